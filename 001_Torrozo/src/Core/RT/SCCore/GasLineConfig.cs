namespace Torrozo.Core.RT.SCCore
{
    /// <summary>
    /// Which of the five gas lines are fitted, and the gas each carries.
    /// </summary>
    public class GasLineConfig
    {
        public bool Gas1Enable { get; set; }
        public string Gas1Name { get; set; }
        public bool Gas2Enable { get; set; }
        public string Gas2Name { get; set; }
        public bool Gas3Enable { get; set; }
        public string Gas3Name { get; set; }
        public bool Gas4Enable { get; set; }
        public string Gas4Name { get; set; }
        public bool Gas5Enable { get; set; }
        public string Gas5Name { get; set; }
    }
}
