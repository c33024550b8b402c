// Stand-in for the isCompanion interop assembly ZallanexElectric.IsCompanionLib: only what WFCLControl uses.
namespace ZallanexElectric.IsCompanionLib
{
    public interface IisCompanion
    {
        void GetGuiDllPath(int formId, out string dtmPath, out string dllName, out string guiName);
        string GetInterfaceVersion();
        string CET_Environment { get; }
    }
}
