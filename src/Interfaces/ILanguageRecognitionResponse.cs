using System.Collections.Generic;

namespace Recognition.Interfaces
{
    /// <summary>
    /// The prediction for an utterance.
    /// </summary>
    public interface ILanguageRecognitionResponse
    {
        string GetTopIntent();

        IReadOnlyDictionary<string, double?> GetIntents();

        IReadOnlyDictionary<string, IReadOnlyList<EntityInfo>> GetEntities();
    }
}
