using System;
using Newtonsoft.Json;

namespace Eltador.Assets
{
    /// <summary>
    /// Parses asset definition files (JSON) into <see cref="AssetDefinition"/>s and their
    /// <see cref="AssetDefinitionHead"/>s.
    /// </summary>
    public class AssetDefinitionParser
    {
        private readonly ILogger _logger;

        /// <param name="logger">Receives parse failures of the Try methods; may be null.</param>
        public AssetDefinitionParser(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Throws a <see cref="JsonException"/> when the text is no definition, or has no id.
        /// </summary>
        public AssetDefinition ParseDefinition(string json)
        {
            AssetDefinition definition = JsonConvert.DeserializeObject<AssetDefinition>(json);
            if (definition == null || definition.Id == Guid.Empty)
            {
                throw new JsonSerializationException("The asset definition has no id.");
            }

            return definition;
        }

        public bool TryParseDefinition(string json, out AssetDefinition definition)
        {
            try
            {
                definition = ParseDefinition(json);
                return true;
            }
            catch (Exception e)
            {
                _logger?.LogException(e, "Failed to parse an asset definition.");
                definition = null;
                return false;
            }
        }

        /// <summary>
        /// Reads only the head of a definition; returns null when the text is no definition.
        /// </summary>
        public AssetDefinitionHead TryParseHead(string json)
        {
            try
            {
                AssetDefinitionHead head = JsonConvert.DeserializeObject<AssetDefinitionHead>(json);
                return head?.Id == Guid.Empty ? null : head;
            }
            catch (Exception e)
            {
                _logger?.LogException(e, "Failed to parse an asset definition head.");
                return null;
            }
        }
    }
}
