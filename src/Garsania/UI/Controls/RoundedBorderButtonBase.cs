/*
 * Abstract button control that stacks a custom-drawn rounded rectangle, a row holding an optional
 * icon and a text label, and a hidden spinner label in one Grid. Subclasses do the drawing through
 * RoundedRectDrawingFunction, and DrawRoundedRectangle builds the rounded path for them. The
 * bindable border and colour properties redraw the rectangle when they change, and changes to
 * corner radius or border width also reset the label padding through CalculateLabelPadding.
 * Setting IsAnimateWait disables the button, swaps the label row for a spinner that keeps
 * rotating, and clearing it restores the row and stops the spin.
 */
using NControl.Abstractions;

using NGraphics;


using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Rect = NGraphics.Rect;
using Brush = NGraphics.Brush;
using Point = NGraphics.Point;

namespace Garsania.UI.Controls
{
  public abstract class RoundedBorderButtonBase : BaseNControlButton
  {
    protected readonly Image buttonIcon;

    protected readonly FontAwesomeLabel buttonLabel;

    protected readonly FontAwesomeLabel animatedLabel;

    protected readonly Animation spinAnimation;

    protected readonly StackLayout labelContainer;

    protected readonly NControlView roundedRect;

    protected readonly Grid gridContainer;

    /// <summary>
    /// Read once from the Android application context when the type initializes, so the class needs
    /// that context to exist. DrawRoundedRectangle multiplies the corner radius by it: with density
    /// 2.0, a CornerRadius of 8 becomes 16.
    /// </summary>
    protected static double density = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;

    /// <summary>
    /// roundedRect uses this as its DrawingFunction, so it runs each time roundedRect is
    /// invalidated.
    /// </summary>
    protected abstract void RoundedRectDrawingFunction(ICanvas canvas, Rect rect);

    public static BindableProperty CornerRadiusProperty = BindableProperty
      .Create(
      nameof(RoundedBorderButtonBase.CornerRadius),
      typeof(int),
      typeof(RoundedBorderButtonBase),
      0,
      BindingMode.OneWay,
      null,
      (bindable, oldValue, newValue) =>
      {
        var button = (RoundedBorderButtonBase)bindable;
        // Padding is reset before the redraw so the label row and the new border change together.
        // CalculateLabelPadding is virtual, so a subclass can let the radius affect the padding.
        button.LabelPadding = button.CalculateLabelPadding();
        button.roundedRect.Invalidate();
      });

    public static BindableProperty BorderWidthProperty = BindableProperty
      .Create(
      nameof(RoundedBorderButtonBase.BorderWidth),
      typeof(int),
      typeof(RoundedBorderButtonBase),
      1,
      BindingMode.OneWay,
      null,
      (bindable, oldValue, newValue) =>
      {
        var button = (RoundedBorderButtonBase)bindable;
        button.LabelPadding = button.CalculateLabelPadding();
        button.roundedRect.Invalidate();
      });

    public static BindableProperty BorderColorProperty = BindableProperty
      .Create(
      nameof(RoundedBorderButtonBase.BorderColor),
      typeof(Color),
      typeof(RoundedBorderButtonBase),
      Color.Transparent,
      BindingMode.OneWay,
      null,
      (bindable, oldValue, newValue) =>
      {
        ((RoundedBorderButtonBase)bindable).roundedRect.Invalidate();
      });

    public static BindableProperty ButtonFillColorProperty = BindableProperty
      .Create(
      nameof(RoundedBorderButtonBase.ButtonFillColor),
      typeof(Color),
      typeof(RoundedBorderButtonBase),
      Color.Black,
      BindingMode.OneWay,
      null,
      (bindable, oldValue, newValue) =>
      {
        ((RoundedBorderButtonBase)bindable).roundedRect.Invalidate();
      });

    public static BindableProperty ButtonIconSourceProperty = BindableProperty
      .Create(
      nameof(RoundedBorderButtonBase.ButtonIconSource),
      typeof(ImageSource),
      typeof(RoundedBorderButtonBase),
      null,
      BindingMode.OneWay,
      null,
      (bindable, oldValue, newValue) =>
      {
        var button = (RoundedBorderButtonBase)bindable;
        button.buttonIcon.Source = (ImageSource)newValue;
        // The icon is hidden when the source is null so that its 20-unit width and 4-unit right
        // margin do not push the text off centre.
        button.buttonIcon.IsVisible = newValue != null;
      });

    public static BindableProperty IsAnimateWaitProperty = BindableProperty
      .Create(
      nameof(RoundedBorderButtonBase.IsAnimateWait),
      typeof(bool),
      typeof(RoundedBorderButtonBase),
      false,
      BindingMode.OneWay,
      null,
      (bindable, oldValue, newValue) =>
      {
        var button = (RoundedBorderButtonBase)bindable;
        // The redraw comes first so a subclass drawing function can read the new wait state.
        button.roundedRect.Invalidate();
        if ((bool)newValue)
        {
          // The button is disabled while the spinner shows and is enabled again when the wait
          // ends.
          button.IsEnabled = false;
          button.labelContainer.IsVisible = false;
          button.animatedLabel.IsVisible = true;
          // The animation steps every 16 ms over 2000 ms, and repeat always returns true, so the
          // spinner turns once every two seconds until AbortAnimation is called with the same
          // "spinAnimation" name.
          button.animatedLabel.Animate("spinAnimation", button.spinAnimation, 16, 2000, repeat: () => true);
        }
        else
        {
          button.IsEnabled = true;
          button.labelContainer.IsVisible = true;
          button.animatedLabel.IsVisible = false;
          button.animatedLabel.AbortAnimation("spinAnimation");
        }
      });

    /// <summary>
    /// This hides the base TextProperty. Values go only to buttonLabel, which starts as
    /// string.Empty until Text is first set.
    /// </summary>
    public new static BindableProperty TextProperty = BindableProperty
      .Create(
      nameof(RoundedBorderButtonBase.Text),
      typeof(string),
      typeof(RoundedBorderButtonBase),
      null,
      BindingMode.OneWay,
      null,
      (bindable, oldValue, newValue) =>
      {
        ((RoundedBorderButtonBase)bindable).buttonLabel.Text = (string)newValue;
      });

    public RoundedBorderButtonBase()
    {
      // The control's own background stays transparent so only the drawn rectangle shows through.
      base.BackgroundColor = Color.Transparent;
      this.buttonLabel = new FontAwesomeLabel {
        Text = string.Empty,
        TextColor = Color.Black,
        FontSize = 18.0,
        BackgroundColor = Color.Transparent,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
        VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
      };
      this.animatedLabel = new FontAwesomeLabel {
        Text = FontAwesomeLabel.FASpinner,
        TextColor = Color.Black,
        FontSize = 18.0,
        BackgroundColor = Color.Transparent,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
        VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
        IsVisible = false
      };
      // The rotation rises linearly from 0 to 360 degrees, so repeated runs join up with no
      // visible jump.
      this.spinAnimation = new Animation((double val) => {
        this.animatedLabel.Rotation = val;
      }, 0.0, 360.0, Easing.Linear, null);
      this.buttonIcon = new Image {
        Aspect = Aspect.AspectFit,
        WidthRequest = 20.0,
        HeightRequest = 20.0,
        Margin = new Thickness(0.0, 0.0, 4.0, 0.0),
        HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
        VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
        IsVisible = false
      };
      // In a horizontal stack the icon sits to the left of the text. Spacing is 0, so the icon's
      // right margin is the only gap between them.
      this.labelContainer = new StackLayout {
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true),
        VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
        Spacing = 0.0,
        Children = {
          this.buttonIcon,
          this.buttonLabel
        }
      };
      this.roundedRect = new NControlView {
        DrawingFunction = this.RoundedRectDrawingFunction
      };
      // The Grid has no row or column definitions, so all three children share one cell and are
      // layered in order: rectangle at the back, then the label row and spinner on top.
      this.gridContainer = new Grid {
        Children = {
          this.roundedRect,
          this.labelContainer,
          this.animatedLabel
        }
      };
      base.Content = this.gridContainer;
    }

    /// <summary>
    /// The path starts on the top edge just past the top-left corner and runs clockwise. Each
    /// corner is a cubic curve whose first control point is its start point and whose second is the
    /// sharp corner. For example, with a rect of (0,0,100,40), density 2 and radius 5, the radius
    /// becomes 10: the top line runs from (10,0) to (90,0), then curves to (100,10). The pen
    /// strokes the outline and the brush fills it.
    /// </summary>
    public static void DrawRoundedRectangle(ICanvas canvas, Rect rect, Brush backgroundBrush, Pen borderPen, int cornerRadius)
    {
      double pointCornerRadius = RoundedBorderButtonBase.density * cornerRadius;
      double rectX = rect.X;
      double rectY = rect.Y;
      double rectWidth = rect.Width;
      double rectHeight = rect.Height;
      canvas.DrawPath(new PathOp[] {
        new MoveTo(rectX + pointCornerRadius, rectY),
        new LineTo(rectX + rectWidth - pointCornerRadius, rectY),
        new CurveTo(new Point(rectX + rectWidth - pointCornerRadius, rectY), new Point(rectX + rectWidth, rectY), new Point(rectX + rectWidth, rectY + pointCornerRadius)),
        new LineTo(rectX + rectWidth, rectY + rectHeight - pointCornerRadius),
        new CurveTo(new Point(rectX + rectWidth, rectY + rectHeight - pointCornerRadius), new Point(rectX + rectWidth, rectY + rectHeight), new Point(rectX + rectWidth - pointCornerRadius, rectY + rectHeight)),
        new LineTo(rectX + pointCornerRadius, rectY + rectHeight),
        new CurveTo(new Point(rectX + pointCornerRadius, rectY + rectHeight), new Point(rectX, rectY + rectHeight), new Point(rectX, rectY + rectHeight - pointCornerRadius)),
        new LineTo(rectX, rectY + pointCornerRadius),
        new CurveTo(new Point(rectX, rectY + pointCornerRadius), new Point(rectX, rectY), new Point(rectX + pointCornerRadius, rectY)),
        new ClosePath()
      }, borderPen, backgroundBrush);
    }

    /// <summary>
    /// The base click animation gets a scale of 0.9 from this override.
    /// </summary>
    public override double ClickAnimationScale {
      get {
        return 0.9;
      }
    }

    /// <summary>
    /// Both the control and the separate drawing view are invalidated, because redrawing only the
    /// control would not redraw the rectangle.
    /// </summary>
    public void Invalidate()
    {
      base.Invalidate();
      this.roundedRect.Invalidate();
    }

    public int CornerRadius
    {
      get {
        return (int)base.GetValue(CornerRadiusProperty);
      }
      set {
        base.SetValue(CornerRadiusProperty, value);
      }
    }

    public int BorderWidth
    {
      get {
        return (int)base.GetValue(BorderWidthProperty);
      }
      set {
        base.SetValue(BorderWidthProperty, value);
      }
    }

    public Color BorderColor
    {
      get {
        return (Color)base.GetValue(BorderColorProperty);
      }
      set {
        base.SetValue(BorderColorProperty, value);
      }
    }

    public Color ButtonFillColor
    {
      get {
        return (Color)base.GetValue(ButtonFillColorProperty);
      }
      set {
        base.SetValue(ButtonFillColorProperty, value);
      }
    }

    public ImageSource ButtonIconSource
    {
      get {
        return (ImageSource)base.GetValue(ButtonIconSourceProperty);
      }
      set {
        base.SetValue(ButtonIconSourceProperty, value);
      }
    }

    /// <summary>
    /// This hides the base IsVisible, so the extra redraw only runs when the property is set
    /// through this type.
    /// </summary>
    public new bool IsVisible
    {
      get {
        return base.IsVisible;
      }
      set {
        base.IsVisible = value;
        this.roundedRect.Invalidate();
      }
    }

    public bool IsAnimateWait
    {
      get {
        return (bool)base.GetValue(IsAnimateWaitProperty);
      }
      set {
        base.SetValue(IsAnimateWaitProperty, value);
      }
    }

    public new string Text
    {
      get {
        return (string)base.GetValue(TextProperty);
      }
      set {
        base.SetValue(TextProperty, value);
      }
    }

    /// <summary>
    /// The spinner gets the same colour as the text, but the getter reads only buttonLabel. This is
    /// a plain property, not a bindable one.
    /// </summary>
    public Color TextColor
    {
      get {
        return this.buttonLabel.TextColor;
      }
      set {
        this.buttonLabel.TextColor = value;
        this.animatedLabel.TextColor = value;
      }
    }

    /// <summary>
    /// Like TextColor, this sets both labels so the spinner matches the text size.
    /// </summary>
    public double FontSize
    {
      get {
        return this.buttonLabel.FontSize;
      }
      set {
        this.buttonLabel.FontSize = value;
        this.animatedLabel.FontSize = value;
      }
    }

    public bool UseSolidFont
    {
      get {
        return this.buttonLabel.UseSolidFont;
      }
      set {
        // Only the text label changes. The spinner keeps its own font setting.
        this.buttonLabel.UseSolidFont = value;
      }
    }

    public LayoutOptions LabelHorizontalOptions
    {
      get {
        return this.labelContainer.HorizontalOptions;
      }
      set {
        this.labelContainer.HorizontalOptions = value;
      }
    }

    public LayoutOptions LabelVerticalOptions
    {
      get {
        return this.labelContainer.VerticalOptions;
      }
      set {
        this.labelContainer.VerticalOptions = value;
      }
    }

    /// <summary>
    /// This is the label row's padding. A change to CornerRadius or BorderWidth overwrites it with
    /// CalculateLabelPadding.
    /// </summary>
    public Thickness LabelPadding
    {
      get {
        return this.labelContainer.Padding;
      }
      set {
        this.labelContainer.Padding = value;
      }
    }

    protected virtual Thickness CalculateLabelPadding()
    {
      // The default is a uniform padding equal to the border width, so a BorderWidth of 2 gives 2
      // on every side and keeps the row clear of the stroke.
      return new Thickness(this.BorderWidth);
    }
  }
}
