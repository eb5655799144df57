// Stand-in for the Nintendo SDK plug-in types (nn.hid): the vibration structures that nn.hid.VibrationFile passes by reference.
namespace nn.hid
{
    /// <summary>What the parser reports about a vibration file.</summary>
    public struct VibrationFileInfo
    {
    }

    /// <summary>The parser's state for one vibration file.</summary>
    public struct VibrationFileParserContext
    {
    }

    /// <summary>One vibration sample.</summary>
    public struct VibrationValue
    {
    }
}
