/*
 * Plain data holder for a material's Guid, integer revision, name, language and thumbnail download
 * address, with public setters and no validation.
 */
using System;

namespace Eltador.MaterialDeployment.Adapter.DTOs
{
    public class MaterialMetaDataDto
    {
        public MaterialMetaDataDto()
        {
            
        }

        public Guid Guid { get; set; }

        public Int32 Revision { get; set; }

        public String Name { get; set; }

        public String Language { get; set; }

        public String ThumbnailDownloadUrl { get; set; }
    }
}
