using System.Collections.Generic;

using DtmStandIn;
using ZallanexElectric.DtmGuiLibrary;

/// <summary>
/// The stand-in GUI, recording the calls that the control makes to its own handlers; the stand-in DTM names it as form 2.
/// </summary>
public class RecordingGui : ParameterGui
{
    public readonly List<string> Calls = new List<string>();
    public bool TakeMessages;
    public bool RefuseDispose;

    public RecordingGui(RuntimeWrapper runtime) : base(runtime)
    {
    }

    public override void DtmInitBeforeReturn()
    {
        Calls.Add("DtmInitBeforeReturn");
    }

    public override bool IisFdtActiveX4_ActiveXMessage_Pre(object vMessage, object vData)
    {
        // True makes the control skip its own handling of the message.
        return TakeMessages;
    }

    public override void IisFdtActiveX4_ActiveXMessage(object vMessage, object vData)
    {
        // Reached for a message the control does not know, such as 99; Post then gets False.
        Calls.Add("own " + vMessage);
    }

    public override void IisFdtActiveX4_ActiveXMessage_Post(object vMessage, object vData, bool handled)
    {
        Calls.Add("post " + handled);
    }

    public override bool GlobalDispose(bool disposing)
    {
        // RefuseDispose short-circuits, so the base never disposes and PrepareToRelease returns
        // false.
        return !RefuseDispose && base.GlobalDispose(disposing);
    }
}
