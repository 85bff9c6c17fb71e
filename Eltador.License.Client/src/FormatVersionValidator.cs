/*
 * Checks a format version number with the server by sending a GET to a path under an admin assets
 * root built from settings.Uri and StringTable entries, with the version formatted into the path,
 * and returns the response's Successful flag.
 */
namespace LicenseClient

{
    using System;


    using System.Threading.Tasks;

    using Eltador.AssetManagement;



    public class FormatVersionValidator : IIdValidator

    {

        private readonly ClientSettings settings;



        private readonly HttpTransport transport;



        public FormatVersionValidator(HttpTransport transport, ClientSettings settings)

        {

            this.settings = settings;

            this.transport = transport;

        }



        private Uri AssetsAdminRoot => new Uri(this.settings.Uri, StringTable.GetString(5279));



        public async Task<bool> IsValidId(int formatVersion)

        {

            var uri = new Uri(

                this.AssetsAdminRoot,

                string.Format(StringTable.GetString(7382), formatVersion));



            // No timeout or cancellation token is passed here, unlike the download call in
            // AssetDownloadClient.
            var response = await HttpRequests

                               .GetAsync<AssetFormatVersionValidationResponse>(this.transport, uri)

                               .ConfigureAwait(false);



            return response.Successful;

        }

    }

}
