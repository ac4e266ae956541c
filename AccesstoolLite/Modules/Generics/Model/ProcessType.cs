/*
 * Eight process kinds numbered zero to seven by order, None being the default.
 */
namespace AccesstoolLite.Modules.Generics.Model
{
    public enum ProcessType
    {
        None,
        ProcessInfo,
        ProcessOk,
        ProcessError,
        ProcessWarning,
        ProcessWorkingSimple,
        ProcessWorkingActivity,
        ProcessWorkingProgress
    }
}
