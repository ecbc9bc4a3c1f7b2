// The calling layer's namespace. IceRtpSession imports it; the types it once held
// (CodecPreferences) now live in Softphone.Shared.Models.
namespace Softphone.Shared.Services.Calling
{
}
