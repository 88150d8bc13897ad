// Plain stand-in for the host's WPF runtime under Mono (see the project file): no UI, nothing compiles against it.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]
