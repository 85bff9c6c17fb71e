/*
 * Maps the managed scene operations onto the native view calls of one renderer instance. Each
 * method makes one native call, reports the code through HandleResult under the scene method's
 * name, and returns it.
 */
namespace Eltador.RendererApi
{
    internal class EltadorSceneApi : IEltadorSceneApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorSceneApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult AddScene(int id, string name, in SceneParams scene)
        {
            // A scene here is a native view: the id, name and parameters are forwarded unchanged
            // to Eltador_AddView.
            var r = _eltadorHandle.Api.Eltador_AddView(_eltadorHandle.Instance, id, name, scene);
            _eltadorHandle.HandleResult(r, nameof(AddScene));
            return r;
        }

        public EltadorResult RemoveScene(int id)
        {
            var r = _eltadorHandle.Api.Eltador_RemoveView(_eltadorHandle.Instance, id);
            _eltadorHandle.HandleResult(r, nameof(RemoveScene));
            return r;
        }

        public EltadorResult RemoveAllScenes()
        {
            var r = _eltadorHandle.Api.Eltador_RemoveAllViews(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(r, nameof(RemoveAllScenes));
            return r;
        }

        /// <summary>
        /// Calls made through IEltadorSceneApi are routed to the public AddScene, so both entry
        /// points share one implementation.
        /// </summary>
        EltadorResult IEltadorSceneApi.AddScene(int id, string name, in SceneParams scene)
        {
            return AddScene(id, name, scene);
        }

    }
}
