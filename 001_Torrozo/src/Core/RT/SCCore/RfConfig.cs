/*
 * Settings section for the pulsing-function switch, keyed RfConfig_EnablePulsingFunction in
 * SCValue.
 */
namespace Torrozo.Core.RT.SCCore
{
    public class RfConfig
    {
        public bool EnablePulsingFunction { get; set; }
    }
}
