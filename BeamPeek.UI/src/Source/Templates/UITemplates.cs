/*
 * Gathers the XAML templates of the BeamPeek UI as shared static properties. Each one is built
 * through UITemplate.FromUri from an absolute pack URI that points into the Templates folder of
 * the BeamPeek.UI assembly. Each property is get-only with an initializer, so its template is
 * created once and every caller, such as the report ribbon loader, reads the same instance.
 */
namespace BeamPeek.UI.Source.Templates {
  using EvsaLix.UI.Templating;
  using System;

  public static class UITemplates {
    /// <summary>
    /// Pack URI prefix for resources compiled into the BeamPeek.UI assembly. It must end in a slash
    /// because each property appends only a file name, so moving or renaming a .xaml file means
    /// changing the matching string below.
    /// </summary>
    private const string UI_Source = "pack://application:,,,/BeamPeek.UI;component/Templates/";
    public static UITemplate DeviceSelection { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "DeviceSelection.xaml", UriKind.Absolute));

    public static UITemplate StartStop { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "StartStop.xaml", UriKind.Absolute));

    public static UITemplate BasisWLSettings { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "BasisWLSettings.xaml", UriKind.Absolute));

    /// <summary>
    /// The property and file names differ here, as they do for RunWorkspace (Run.xaml) and Report
    /// (BeamPeekReport.xaml), so trace a template by its file name.
    /// </summary>
    public static UITemplate TempStatusItems { get; }
     = UITemplate.FromUri(new Uri(UI_Source + "TempStatuses.xaml", UriKind.Absolute));

    public static UITemplate Results { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "Results.xaml", UriKind.Absolute));

    public static UITemplate DeviceAlias { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "DeviceAlias.xaml", UriKind.Absolute));

    public static UITemplate BeamDisplay2D { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "BeamDisplay2D.xaml", UriKind.Absolute));

    public static UITemplate Carousel3D { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "Carousel3D.xaml", UriKind.Absolute));

    public static UITemplate CausticDisplay { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "CausticDisplay.xaml", UriKind.Absolute));

    public static UITemplate CausticControl { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "CausticControl.xaml", UriKind.Absolute));

    public static UITemplate RunRibbonPanel { get;  }
      = UITemplate.FromUri(new Uri(UI_Source + "RunRibbonPanel.xaml", UriKind.Absolute));

    public static UITemplate RunWorkspace { get;  }
      = UITemplate.FromUri(new Uri(UI_Source + "Run.xaml", UriKind.Absolute));

    public static UITemplate CausticSimulator { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "CausticSimulator.xaml", UriKind.Absolute));

    public static UITemplate Persistence { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "Persistence.xaml", UriKind.Absolute));

    public static UITemplate Report { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "BeamPeekReport.xaml", UriKind.Absolute));

    public static UITemplate About { get; }
      = UITemplate.FromUri(new Uri(UI_Source + "About.xaml", UriKind.Absolute));

  }
}
