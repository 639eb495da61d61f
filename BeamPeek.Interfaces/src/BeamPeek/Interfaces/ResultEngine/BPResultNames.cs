/*
 * Gives each result a string name and a ResultIdentifier built from that name, so code can refer
 * to a result by text or by identifier. Each of the 18 constants has one static readonly
 * identifier, declared in the same order.
 */
using EvsaLix.Results;

namespace BeamPeek.Interfaces.ResultEngine {
    public static class BPResultNames {
        /// <summary>
        /// A const is copied into every assembly that uses it when that assembly compiles, so after
        /// a string here is edited, those assemblies keep the old text until they are rebuilt.
        /// </summary>
        public const string BP_RUN = "BPRun";

        /// <summary>
        /// The identifier carries the string, not the constant's name: WaistDiameter below wraps
        /// "w02", so renaming a constant leaves the identifier as it was, while editing its text
        /// changes it.
        /// </summary>
        public const string WAIST_DIAMETER = "w02";
        public const string WAIST_LOCATION = "z02";
        public const string POWERDENSITY_AT_WAIST = "powerDensityWaist";
        public const string BP_M2 = "bpM2";
        public const string THETA_02 = "theta02";
        public const string RAYLEIGH_LENGTH = "rayleigh";
        public const string BPP = "bpp";
        public const string BP_K = "bpk";
        public const string ZLOCATION = "zlocation";

        //Quantitative frame results
        public const string AlignmentX = "XAlignment";
        public const string FitPoints = "fitPoints";
        public const string AlignmentY = "YAlignment";
        public const string ELLIPTICITY = "Ellipticity";
        public const string FocalPlaneOffset = "FocalPlaneOffset";
        public const string OpticalAxisX = "OpticalAxisX";
        public const string OpticalAxisY = "OpticalAxisY";

        public const string POWER_AT_MIN_Z = "PowerAtMinZ";

        /// <summary>
        /// Each identifier is created once by the static initializer; because its argument is a
        /// compile-time constant, declaration order here doesn't matter.
        /// </summary>
        public static readonly ResultIdentifier BpRun =
            new ResultIdentifier(BPResultNames.BP_RUN);

        public static readonly ResultIdentifier WaistDiameter =
           new ResultIdentifier(BPResultNames.WAIST_DIAMETER);

        public static readonly ResultIdentifier WaistLocation =
           new ResultIdentifier(BPResultNames.WAIST_LOCATION);

        public static readonly ResultIdentifier PowerdensityAtWaist =
           new ResultIdentifier(BPResultNames.POWERDENSITY_AT_WAIST);

        public static readonly ResultIdentifier BpM2 =
           new ResultIdentifier(BPResultNames.BP_M2);

        public static readonly ResultIdentifier Theta02 =
           new ResultIdentifier(BPResultNames.THETA_02);

        public static readonly ResultIdentifier RayleighLength =
          new ResultIdentifier(BPResultNames.RAYLEIGH_LENGTH);

        public static readonly ResultIdentifier Bpp =
           new ResultIdentifier(BPResultNames.BPP);

        public static readonly ResultIdentifier BpK =
           new ResultIdentifier(BPResultNames.BP_K);

        public static readonly ResultIdentifier Zlocation =
           new ResultIdentifier(BPResultNames.ZLOCATION);

        /// <summary>
        /// These field names differ from their constants only in letter case, such as Alignmentx
        /// for AlignmentX and Focalplaneoffset for FocalPlaneOffset; C# treats each pair as two
        /// separate members, one a string and one a ResultIdentifier.
        /// </summary>
        public static readonly ResultIdentifier Alignmentx =
           new ResultIdentifier(BPResultNames.AlignmentX);

        public static readonly ResultIdentifier Fitpoints =
           new ResultIdentifier(BPResultNames.FitPoints);

        public static readonly ResultIdentifier Alignmenty =
           new ResultIdentifier(BPResultNames.AlignmentY);

        public static readonly ResultIdentifier Ellipticity =
           new ResultIdentifier(BPResultNames.ELLIPTICITY);

        public static readonly ResultIdentifier Focalplaneoffset =
           new ResultIdentifier(BPResultNames.FocalPlaneOffset);

        public static readonly ResultIdentifier Opticalaxisx =
           new ResultIdentifier(BPResultNames.OpticalAxisX);

        public static readonly ResultIdentifier Opticalaxisy =
           new ResultIdentifier(BPResultNames.OpticalAxisY);

        public static readonly ResultIdentifier PowerAtMinZ =
           new ResultIdentifier(BPResultNames.POWER_AT_MIN_Z);
    }
}
