/*
 * Builds the label that serves as a group header in a data template. Its Text is bound to the
 * group view model's Name through a typed binding made of a getter, a setter and a property-change
 * handler list. Its style is looked up by the "TitleSmall" key through a service provider that
 * carries the label, parentValues, the chain of name scopes and root. A fixed margin is applied
 * last.
 */
using System.Linq;

namespace Softphone.Desktop.Views {
    public partial class ConsolePage : global::Microsoft.Maui.Controls.ContentView {

        private sealed partial class GroupHeaderTemplate {
            /// <summary>
            /// Each call creates and returns a new Label, so every group header gets its own
            /// instance and binding.
            /// </summary>
            internal object LoadDataTemplate() {
                var label = new global::Microsoft.Maui.Controls.Label();
                // The label gets its own name scope, which is also the innermost scope in the
                // style lookup below.
                var labelScope = new global::Microsoft.Maui.Controls.Internals.NameScope();
                global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(label, labelScope);

                global::Microsoft.Maui.Controls.Xaml.BindingExtension __binding01 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension() {Path = "Name",};
                var __valuefunc02 = default(global::System.Func<global::Softphone.Shared.ViewModels.OperatorConsole.ConsoleGroupViewModel,global::System.ValueTuple<string,bool>>);
                var __setterfunc03 = default(global::System.Action<global::Softphone.Shared.ViewModels.OperatorConsole.ConsoleGroupViewModel,string>);
                // The getter pairs the value with a success flag; if reading Name throws, for
                // example on a null item, it returns the flag as false instead of passing the
                // exception to the binding.
                __valuefunc02 = (__checkedItem) => {
                    string __value = null;
                    try {
                        __value = __checkedItem.Name ?? default(string);
                        return new global::System.ValueTuple<string, bool>(__value, true);
                    } catch {
                        return new global::System.ValueTuple<string, bool>(__value, false);
                    }
                };
                // The setter writes back to Name when the binding mode pushes target changes to
                // the source; any exception from the cast or assignment is discarded here.
                __setterfunc03 = (__checkedItem, __val) => {
                    try {
                        var __parent21 = ((global::Softphone.Shared.ViewModels.OperatorConsole.ConsoleGroupViewModel)__checkedItem);
                        __parent21.Name = __val;
                    } catch {
                    }
                };
                // The handler entry makes the binding watch the item itself for changes to "Name",
                // so a rename of the group updates the label text.
                __binding01.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::Softphone.Shared.ViewModels.OperatorConsole.ConsoleGroupViewModel, string>(
                    __valuefunc02, __setterfunc03, new global::System.Tuple<global::System.Func<global::Softphone.Shared.ViewModels.OperatorConsole.ConsoleGroupViewModel, object>, string>[] {
                        new global::System.Tuple<global::System.Func<global::Softphone.Shared.ViewModels.OperatorConsole.ConsoleGroupViewModel, object>, string>(
                        (global::Softphone.Shared.ViewModels.OperatorConsole.ConsoleGroupViewModel __checkedItem) => __checkedItem, "Name")});
                // These lines copy the extension's settings onto the typed binding; only Path was
                // set on the extension, so the rest keep their default values.
                __binding01.TypedBinding.Mode = __binding01.Mode;
                __binding01.TypedBinding.Converter = __binding01.Converter;
                __binding01.TypedBinding.ConverterParameter = __binding01.ConverterParameter;
                __binding01.TypedBinding.StringFormat = __binding01.StringFormat;
                __binding01.TypedBinding.Source = __binding01.Source;
                __binding01.TypedBinding.UpdateSourceEventName = __binding01.UpdateSourceEventName;
                __binding01.TypedBinding.FallbackValue = __binding01.FallbackValue;
                __binding01.TypedBinding.TargetNullValue = __binding01.TargetNullValue;
                var __bindobj04 = (global::Microsoft.Maui.Controls.BindableObject) label;
                __bindobj04.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, __binding01.TypedBinding);

                var __parent24 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension {Key = "TitleSmall",  };
                // The label and then parentValues form the object chain, and the scopes run from
                // the label outward, so the key can be resolved from the label's surroundings up
                // to root.
                var __valueTarget = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(
                    new object[] { label }.Concat(parentValues).ToArray(),
                    global::Microsoft.Maui.Controls.VisualElement.StyleProperty,
                    new global::Microsoft.Maui.Controls.Internals.NameScope[] { labelScope, labelScope, _scope350, _scope338, _scope59, _scope0 },
                    root);
                var __service25 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
                __service25.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueTarget);
                __service25.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __valueTarget);
                __service25.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IRootObjectProvider), __valueTarget);
                __service25.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider),
                    new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(420, 40)));
                // The resolved value is applied to StyleProperty.
                var __assign23 = __parent24.ProvideValue(__service25);
                label.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __assign23);
                global::Microsoft.Maui.Controls.Label __assign22 = (label);
                // Thickness takes left, top, right and bottom, so the header has 12 units above
                // it, 4 below it and none at the sides.
                __assign22.Margin = new global::Microsoft.Maui.Thickness(0, 12, 0, 4);

                return label;
            }
        }
    }
}
