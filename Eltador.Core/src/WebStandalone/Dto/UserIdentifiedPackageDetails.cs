namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// A package together with its owner; account packages have no owner (null).
    /// </summary>
    public class UserIdentifiedPackageDetails : PackageDetails
    {
        public UserIdentifiedPackageDetails(PackageDetails package, UserIdentity owner)
        {
            Id = package.Id;
            ProjectName = package.ProjectName;
            Title = package.Title;
            EltadorVersion = package.EltadorVersion;
            ViewLink = package.ViewLink;
            CreateTime = package.CreateTime;
            Owner = owner;
        }

        public UserIdentity Owner { get; }
    }
}
