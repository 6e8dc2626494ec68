using Xunit;

// The screens share static session state (parametros) and one WinForms thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
