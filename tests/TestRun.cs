using Xunit;

// Mono's GDI+ and WinForms, which several tests reach (bitmaps, the plug-ins' browser), are not safe
// to use from parallel test threads: the test host can crash in native code. Tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
