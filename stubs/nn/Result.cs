// Stand-in for the Nintendo SDK plug-in types (nn): the result and error-range types that nn.hid.VibrationFile names.
namespace nn
{
    /// <summary>The result a native SDK call returns.</summary>
    public struct Result
    {
    }

    /// <summary>A range of error descriptions within one SDK module.</summary>
    public class ErrorRange
    {
        private readonly int module;
        private readonly int descriptionStart;
        private readonly int descriptionEnd;

        public ErrorRange(int module, int descriptionStart, int descriptionEnd)
        {
            this.module = module;
            this.descriptionStart = descriptionStart;
            this.descriptionEnd = descriptionEnd;
        }
    }
}
