/*
 * Shows a PDF entry as an icon with text. While IsDownloading is true, the icon becomes a "cached"
 * glyph in the app's primary color that spins; otherwise it is a red PDF icon. Changing
 * IsDownloading, whether from code or through the two-way binding, runs the change callback, which
 * swaps the icon and color and starts or stops the spin.
 */
using Xamarin.Forms;

using RapidServiceRequest.Extensions;
using RapidServiceRequest.Views.Controls;

namespace RapidServiceRequest.Views.Equipment {
  public class EquipmentPdfFile : IconWithTextDisplayBlock {
    public static readonly BindableProperty ProviderKeyProperty = BindableProperty.Create("ProviderKey", typeof(string), typeof(EquipmentPdfFile), null, BindingMode.TwoWay);
    public static readonly BindableProperty IsDownloadingProperty = BindableProperty.Create("IsDownloading", typeof(bool), typeof(EquipmentPdfFile), false, BindingMode.TwoWay, null, IsDownloadingPropertyChanged);
    private Animation rotation;

    public string ProviderKey {
      set { SetValue(ProviderKeyProperty, value); }
      get { return (string)GetValue(ProviderKeyProperty); }
    }

    public bool IsDownloading {
      set { SetValue(IsDownloadingProperty, value); }
      get { return (bool)GetValue(IsDownloadingProperty); }
    }

    private static void IsDownloadingPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
      ((EquipmentPdfFile)bindable).ToggleIsDownloading();
    }

    public EquipmentPdfFile() : base() {
      Icon = "picture_as_pdf";
      IconLabelControl.TextColor = Color.Red;
      TextLabelControl.InputTransparent = true;
    }

    private void ToggleIsDownloading() {
      if (!IsDownloading) {
        Icon = "picture_as_pdf";
        IconLabelControl.TextColor = Color.Red;

        // The "rotate" name must match the handle used in Commit, or the looping animation would
        // keep running.
        this.AbortAnimation("rotate");
      } else {
        Icon = "cached";
        IconLabelControl.TextColor = RSRApp.Instance.GetAppPrimaryColor();

        rotation = new Animation(v => { IconLabelControl.Rotation = v; }, 0, 360);
        // One full turn takes 1000 ms, with frames every 16 ms. Because the repeat callback always
        // returns true, the turn loops until it is aborted. The finished callback then resets the
        // rotation to 0 so the PDF icon is shown upright.
        rotation.Commit(this, "rotate", 16, 1000, Easing.Linear, (v, c) => { IconLabelControl.Rotation = 0; }, () => true);
      }
    }
  }
}
