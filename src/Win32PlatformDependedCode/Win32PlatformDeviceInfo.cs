/*
 * Reports fixed Win32 device capabilities to the shared platform layer: AC3 and all codecs are
 * allowed for ProgEngine, and the model identifier is constant.
 */
using System.Text;


namespace Win32PlatformDependedCode
{
    class Win32PlatformDeviceInfo : CPC.PlatformDepended.IPlatformDeviceInfo
    {
        public override bool IsAc3PossibleForProgEngine()
        {
            return true;
        }

        public override CPC.Engines.ProgEngine.ECodecPossible GetCodecsPossible()
        {
            return CPC.Engines.ProgEngine.ECodecPossible.All;
        }

        public override string GetDeviceModelID()
        {
            return "win";
        }

        /// <summary>
        /// Appends nothing to sb, whatever the value of verbose.
        /// </summary>
        public override void AddOSInfo(StringBuilder sb, bool verbose)
        {

        }
    }
}
