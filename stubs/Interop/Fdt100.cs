// Stand-in for the FDT 1.x interop assembly Jigfdt.Fdt100: only what WFCLControl uses.
namespace Jigfdt.Fdt100
{
    public interface IDtm
    {
    }

    public interface IFdtContainer
    {
    }

    public interface IDtmActiveXControl
    {
        bool Init(string invokeId, string functionCall, IDtm dtm);
        bool PrepareToRelease();
    }
}
