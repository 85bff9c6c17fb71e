using System;

namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// An uploaded web standalone package as the service lists it.
    /// </summary>
    public class PackageDetails
    {
        public Guid Id { get; set; }

        public string ProjectName { get; set; }

        public string Title { get; set; }

        public string EltadorVersion { get; set; }

        public string ViewLink { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
