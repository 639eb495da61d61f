using EvsaLix.Application;

// The profiler's application type: its licence checks, setup and data files.
[assembly: ApplicationType(ApplicationTypes.BeamGage)]
