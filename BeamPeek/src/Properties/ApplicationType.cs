using EvsaLix.Application;

// EvsaLixApplication.FindApplicationInfo() reports the program whose assembly carries this.
[assembly: ApplicationType(ApplicationTypes.BeamPeek)]
