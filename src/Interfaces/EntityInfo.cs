using System.Collections.Generic;

namespace Recognition.Interfaces
{
    /// <summary>
    /// An entity found in an utterance: where it stands and its values.
    /// </summary>
    public class EntityInfo
    {
        public long StartIndex { get; set; }

        public long Length { get; set; }

        public List<string> Values { get; } = new List<string>();
    }
}
