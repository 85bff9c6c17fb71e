/*
 * Holds one site context's import parameters, visibility and placement matrix, with the matrix
 * written and read through Mat4Converter when Newtonsoft.Json handles it.
 */
using GlmSharp;
using Newtonsoft.Json;
using System;

namespace Eltador.SiteContext
{
    [Serializable]
    public record SiteContextConfiguration
    {
        private readonly SiteContextImportParameters importParameters;

        /// <summary>
        /// Unlike the other two fields, this one has a public setter, so the placement can change
        /// after construction.
        /// </summary>
        private mat4 transformation;

        private readonly SiteContextVisibility visibility;

        public SiteContextImportParameters ImportParameters
        {
            get
            {
                return importParameters;
            }
            init
            {
                importParameters = value;
            }
        }

        [JsonConverter(typeof(Mat4Converter))]
        public mat4 Transformation
        {
            get
            {
                return transformation;
            }
            set
            {
                transformation = value;
            }
        }

        public SiteContextVisibility Visibility
        {
            get
            {
                return visibility;
            }
            init
            {
                visibility = value;
            }
        }

        public SiteContextConfiguration()
        {
            // An object initializer that sets Transformation runs after this default and replaces
            // it.
            transformation = SiteContextVisualizer.WorldTransformation;
        }
    }
}
