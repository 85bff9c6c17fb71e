using System.Globalization;
using Eltador.Localization;
using Eltador.Localization.Client;
using Eltador.Localization.Dto;
using Eltador.Localization.Dto.Texts;
using Xunit;

namespace Eltador.WebServices.Tests;

[Collection(StandInCollection.Name)]
public class LocalizationTests(StandInFixture fixture)
{
    [Fact]
    public async Task TextsArePublishedAndReadBack()
    {
        await fixture.Authentication.AuthenticateAsync(StandInFixture.User, StandInFixture.Password);
        var endpoint = fixture.Endpoints.UseLocalizationEndpoint();
        var pending = new PendingTranslationApiClient(fixture.HttpProviders, endpoint);
        var published = new PublishedTranslationApiClient(fixture.HttpProviders, endpoint);
        var reference = Guid.NewGuid();
        var term = Guid.NewGuid();
        var name = new LocalizedString();
        name.SetTranslation("en-US", "Chair");
        name.SetTranslation("de-DE", "Stuhl");

        await pending.EnsureAsync(reference, term, name);
        // A pending translation is not readable as published until its texts are published.
        Assert.Empty((await published.GetAsync(reference, term)).Translations);

        // One reference with two translations gives two published texts.
        var texts = await new PendingTextApiClient(fixture.HttpProviders, endpoint).PublishAsync(new FilterTextRequest { ReferenceGuids = reference });
        Assert.Equal(2, texts.Count);
        Assert.Equal("Stuhl", await published.GetAsync(reference, term, CultureInfo.GetCultureInfo("de-DE")));
        // Reading by Languages.DefaultCulture gives the en-US text here.
        Assert.Equal("Chair", (await published.GetAsync(reference, term))[Languages.DefaultCulture]);
    }
}
