/*
 * A round icon button view that exposes its icon, caption, command, size, tint and outline shape
 * as bindable properties. Changing Diameter rebuilds the shape as a rounded rectangle whose corner
 * radius is half the diameter. Changing Caption raises a change notification for IsCaptionVisible.
 * The constructor builds the shape once so it fits the starting diameter.
 */
namespace Softphone.Mobile.Core.Controls;

public partial class CircleIconButton : ContentView
{
	public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(
		nameof(IconSource),
		typeof(ImageSource),
		typeof(CircleIconButton));

	/// <summary>
	/// IsCaptionVisible is computed and has no bindable property of its own, so a Caption change
	/// raises its notification here to make bindings to it refresh.
	/// </summary>
	public static readonly BindableProperty CaptionProperty = BindableProperty.Create(
		nameof(Caption),
		typeof(string),
		typeof(CircleIconButton),
		propertyChanged: static (bindable, _, _) => ((CircleIconButton)bindable).OnPropertyChanged(nameof(IsCaptionVisible)));

	public static readonly BindableProperty CommandProperty = BindableProperty.Create(
		nameof(Command),
		typeof(System.Windows.Input.ICommand),
		typeof(CircleIconButton));

	public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
		nameof(CommandParameter),
		typeof(object),
		typeof(CircleIconButton));

	/// <summary>
	/// Each Diameter change calls UpdateShape; for example, 56 gives a corner radius of 28, half of
	/// the 56-unit side.
	/// </summary>
	public static readonly BindableProperty DiameterProperty = BindableProperty.Create(
		nameof(Diameter),
		typeof(double),
		typeof(CircleIconButton),
		defaultValue: 56d,
		propertyChanged: static (bindable, _, _) => ((CircleIconButton)bindable).UpdateShape());

	public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(
		nameof(IconSize),
		typeof(double),
		typeof(CircleIconButton),
		defaultValue: 24d);

	public static readonly BindableProperty BackgroundTintProperty = BindableProperty.Create(
		nameof(BackgroundTint),
		typeof(Microsoft.Maui.Graphics.Color),
		typeof(CircleIconButton),
		defaultValue: Microsoft.Maui.Graphics.Color.FromArgb("#2C5AA0"));

	/// <summary>
	/// The default factory gives each instance its own shape object, and its radius of 28 is half
	/// the default Diameter of 56.
	/// </summary>
	public static readonly BindableProperty ShapeCornerRadiusProperty = BindableProperty.Create(
		nameof(ShapeCornerRadius),
		typeof(Microsoft.Maui.Controls.Shapes.Shape),
		typeof(CircleIconButton),
		defaultValueCreator: static _ => new Microsoft.Maui.Controls.Shapes.RoundRectangle
		{
			CornerRadius = new Microsoft.Maui.CornerRadius(28)
		});

	public CircleIconButton()
	{
		InitializeComponent();
		// The default Diameter never fires propertyChanged, so the shape is built explicitly here,
		// replacing the factory default with one derived from the current Diameter.
		UpdateShape();
	}

	public Microsoft.Maui.Controls.ImageSource IconSource
	{
		get => (Microsoft.Maui.Controls.ImageSource)GetValue(IconSourceProperty);
		set => SetValue(IconSourceProperty, value);
	}

	public string Caption
	{
		get => (string)GetValue(CaptionProperty);
		set => SetValue(CaptionProperty, value);
	}

	public System.Windows.Input.ICommand Command
	{
		get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
		set => SetValue(CommandProperty, value);
	}

	public object CommandParameter
	{
		get => GetValue(CommandParameterProperty);
		set => SetValue(CommandParameterProperty, value);
	}

	public double Diameter
	{
		get => (double)GetValue(DiameterProperty);
		set => SetValue(DiameterProperty, value);
	}

	public double IconSize
	{
		get => (double)GetValue(IconSizeProperty);
		set => SetValue(IconSizeProperty, value);
	}

	public Microsoft.Maui.Graphics.Color BackgroundTint
	{
		get => (Microsoft.Maui.Graphics.Color)GetValue(BackgroundTintProperty);
		set => SetValue(BackgroundTintProperty, value);
	}

	public Microsoft.Maui.Controls.Shapes.Shape ShapeCornerRadius
	{
		get => (Microsoft.Maui.Controls.Shapes.Shape)GetValue(ShapeCornerRadiusProperty);
		set => SetValue(ShapeCornerRadiusProperty, value);
	}

	/// <summary>
	/// Null, empty and whitespace-only captions all count as hidden.
	/// </summary>
	public bool IsCaptionVisible => !string.IsNullOrWhiteSpace(Caption);

	/// <summary>
	/// A new RoundRectangle is assigned rather than the old one changed, so ShapeCornerRadius
	/// itself raises a change notification; for example, Diameter 40 gives a radius of 20.
	/// </summary>
	private void UpdateShape()
	{
		ShapeCornerRadius = new Microsoft.Maui.Controls.Shapes.RoundRectangle
		{
			CornerRadius = new Microsoft.Maui.CornerRadius(Diameter / 2)
		};
	}
}
