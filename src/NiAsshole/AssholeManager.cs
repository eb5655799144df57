/*
 * Manager subclass of OctopusManagerBase holding an active flag; OnAwake does nothing.
 */
using DravaVia;


namespace NiAsshole
{
    public class AssholeManager : OctopusManagerBase
    {
        public bool active;
        public override void OnAwake()
        {
            }
        }
}
