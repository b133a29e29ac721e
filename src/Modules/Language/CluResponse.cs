/*
 * Wraps a dynamic conversation prediction and copies its top intent, intent confidence scores and
 * entities into plain dictionaries. Entities are grouped by category: each resolution, or failing
 * that each extra-information key, becomes one EntityInfo that carries the entity's offset and
 * length. An optional workaround rewrites the text of a "number" entity that has exactly one comma
 * so that it uses the invariant decimal separator. Exceptions raised while reading the dynamic
 * data are logged, and whatever was gathered before the exception is returned.
 */
using System.Collections.ObjectModel;
using Recognition.Interfaces;
using VoiceAssistant.Shared;

namespace Recognition.Language;

class CluResponse : ILanguageRecognitionResponse
{
    private readonly string _speechText;
    private readonly bool _userFloatingNumberWorkaround;
    /// <summary>
    /// Members are bound at runtime, so a misspelled or missing member throws only when it is read.
    /// </summary>
    private readonly dynamic _conversationPrediction;

    public CluResponse(string speechText, dynamic conversationPrediction, bool userFloatingNumberWorkaround)
    {
        _speechText = speechText;
        _conversationPrediction = conversationPrediction;
        _userFloatingNumberWorkaround = userFloatingNumberWorkaround;
    }

    public string? GetTopIntent()
    {
        string? topIntent = _conversationPrediction?.TopIntent;
        return topIntent;
    }

    public IReadOnlyDictionary<string, double?> GetIntents()
    {
        Dictionary<string, double?> intents = new Dictionary<string, double?>();
        // Null or absent intents give an empty read-only dictionary, not null.
        if (_conversationPrediction?.Intents != null)
        {
            try
            {
                foreach (var intent in _conversationPrediction?.Intents)
                {
                    // A duplicate category makes Add throw; the catch logs it and keeps the
                    // intents already added.
                    intents.Add(intent.Category, intent.ConfidenceScore);
                }
            }
            catch (Exception e)
            {
                ExceptionLogging.Log("GetEntities Exception", e);
            }
        }
        return new ReadOnlyDictionary<string, double?>(intents);
    }

    public IReadOnlyDictionary<string, IReadOnlyList<EntityInfo>>? GetEntities()
    {
        // Here, unlike intents, absent entities return null rather than an empty dictionary.
        if (_conversationPrediction?.Entities == null)
        {
            return null;
        }

        var entities = new Dictionary<string, IReadOnlyList<EntityInfo>>();

        try
        {
            foreach (var entity in _conversationPrediction?.Entities)
            {
                // The category is added before any values, so it can map to an empty list.
                if (!entities.ContainsKey(entity.Category))
                {
                    entities.Add(entity.Category, new List<EntityInfo>());
                }

                if (entity?.Resolutions != null)
                {
                    foreach (var resolution in entity.Resolutions)
                    {
                        // Floating numbers are sometimes recognized as other types, so check for them first
                        string value = (_userFloatingNumberWorkaround ? RecognizeFloatingNumber(entity) : null) ?? resolution.Value.ToString();
                        var info = new EntityInfo();
                        info.StartIndex = (long)entity.Offset;
                        info.Length = (long)entity.Length;
                        info.Values.Add(value);
                        entities[entity.Category].Add(info);
                    }
                    // Resolutions win; extra information is read only when resolutions are null.
                    continue;
                }

                if (entity?.ExtraInformation != null)
                {
                    foreach (var extraInformation in entity.ExtraInformation)
                    {
                        var info = new EntityInfo();
                        info.StartIndex = (long)entity.Offset;
                        info.Length = (long)entity.Length;
                        info.Values.Add(extraInformation?.Key);
                        entities[entity.Category].Add(info);
                    }
                }
            }
        }
        catch (Exception e)
        {
            ExceptionLogging.Log("GetEntities Exception", e);
        }

        return entities;
    }

    private string? RecognizeFloatingNumber(dynamic entity)
    {
        string? floatingNumber = null;
        try
        {
            if (entity.Category != "number")
            {
                return floatingNumber;
            }

            string floatingNumberString = entity.Text;

            // "3,5" has one comma and is converted; "1,000,000" has two and yields null.
            int matches = System.Text.RegularExpressions.Regex.Matches(floatingNumberString, ",").Count;
            if (matches != 1)
            {
                return floatingNumber;
            }

            // The invariant separator is ".", so "3,5" becomes "3.5".
            floatingNumber = floatingNumberString.Replace(",", System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
        }
        catch (Exception e)
        {
            ExceptionLogging.Log("GetEntities Exception", e);
        }
        return floatingNumber;
    }
}
