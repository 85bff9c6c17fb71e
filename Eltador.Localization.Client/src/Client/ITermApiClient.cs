using Eltador.Localization.Dto.Terms;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public interface ITermApiClient : ICrudApiClient<TermResponse, EnsureTermRequest, FilterTermRequest>
{
}
