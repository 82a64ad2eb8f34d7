namespace MonitorNetwork
{
    public class VmsCommand
    {
        /// <summary>
        /// Bias setting written by VmsContainer's user WB bias builders.
        /// </summary>
        public enum Bias_Setting_mode
        {
            NORMAL,
            IMPROVED_BLACK_SCALE
        }
    }
}
