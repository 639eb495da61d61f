using EvsaLix.Application;

// The profiler is the BeamGage application: its licence checks, setup and data files.
[assembly: ApplicationType(ApplicationTypes.BeamGage)]
