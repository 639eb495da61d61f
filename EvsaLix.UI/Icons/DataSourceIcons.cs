namespace EvsaLix.UI.Icons
{
    /// <summary>
    /// The icons of the data sources; each style name is the key followed by "IconStyle".
    /// </summary>
    public static class DataSourceIcons
    {
        public static readonly IconDescriptor Camera = new(
            nameof(Camera),
            "CameraIconStyle");

        public static readonly IconDescriptor Sp300 = new(
            nameof(Sp300),
            "Sp300IconStyle");

        public static readonly IconDescriptor PyrocamIiihr = new(
            nameof(PyrocamIiihr),
            "PyrocamIiihrIconStyle");

        public static readonly IconDescriptor PyrocamIv = new(
            nameof(PyrocamIv),
            "PyrocamIvIconStyle");

        public static readonly IconDescriptor BeamMaker = new(
            nameof(BeamMaker),
            "BeamMakerIconStyle");
    }
}
