/*
 * Pins the exact JSON that an empty widget snapshot serializes to, so renaming a property,
 * changing its casing, reordering it or changing a default breaks the test.
 */
using System.Text.Json;
using Softphone.Mobile.Core.Services.Widget;

namespace Softphone.Tests.MobileCore;

public class WidgetSnapshotTests
{
    [Fact]
    public void EmptySnapshotUsesTheWidgetsFieldNames()
    {
        var now = new DateTimeOffset(2026, 12, 13, 9, 30, 0, TimeSpan.Zero);

        var json = JsonSerializer.Serialize(WidgetSnapshot.Empty(now));

        Assert.Equal(
            """{"version":1,"generatedAt":"2026-12-13T09:30:00+00:00","accountId":null,"displayName":null,"missedCallCount":0,"unreadVoicemailCount":0,"presence":"offline","isRegistered":false}""",
            json);
    }
}
