using System.Collections.Generic;

namespace ZalveRex.Genius.AG.Utility.Classes
{
    /// <summary>
    /// The rows frmInfo lists, grouped by Category.
    /// </summary>
    public class NetworkInfo : List<NetworkInfoItem>
    {
    }

    public class NetworkInfoItem
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }
}
