/*
 * Client proxy and server-side dispatch for the views interface, where each public method and its
 * matching static On handler share a method id and one wire format. The client method writes its
 * arguments, awaits the remote call and decodes the reply. The handler reads the arguments in the
 * same order, calls the real target and writes the result back. Configure binds every id to its
 * handler and registers the four events, each with lambdas that write the event data on one side
 * and rebuild it on the other. Any change to a write order must be mirrored in the matching read,
 * or the stream falls out of step.
 */
using Eltador.Cad.Views;

namespace Eltador.Cad.Remote;

/// <inheritdoc />
public class RemoteCadViews : RemoteProxy<ICadViews>, ICadViews
{
	/// <inheritdoc />
	public async Task<ICadView[]> GetAllViewsAsync(Documents.ICadDocument document)
	{
		// The call is disposed only after the awaited response has been read, because the using
		// declaration ends at method exit.
		using var call = InitializeMethodCall(MethodIds.Cad_Views_GetAllViews);

		// The document goes over the wire as a reference, and the handler resolves it back with
		// ReadReferenceAsync.
		call.Request.WriteReference(document);

		var response = await call.CallAsync();
		return await response.ReadReferencesAsync<ICadView>();
	}

	private static async Task OnGetAllViewsAsync(ICadViews target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var document = await request.ReadReferenceAsync<Documents.ICadDocument>();
		var callResult = await target.GetAllViewsAsync(document);
		response.WriteReferences(callResult);
	}

	/// <inheritdoc />
	public async Task<bool> CanCreateViewAsync(Documents.ICadDocument document, RenderingSync.ProjectionState projectionState)
	{
		using var call = InitializeMethodCall(MethodIds.Cad_Views_CanCreateView);

		call.Request.WriteReference(document);
		// The enum travels as its int value; the cast back on the server does not check that the
		// number names a defined member.
		call.Request.Write((int)projectionState);

		var response = await call.CallAsync();
		return response.ReadBoolean();
	}

	private static async Task OnCanCreateViewAsync(ICadViews target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var document = await request.ReadReferenceAsync<Documents.ICadDocument>();
		var projectionState = (RenderingSync.ProjectionState)request.ReadInt32();
		var callResult = await target.CanCreateViewAsync(document, projectionState);
		response.Write(callResult);
	}

	/// <inheritdoc />
	public async Task CreateViewAsync(RenderingSync.ViewportSnapshot viewportSnapshot, string viewName)
	{
		using var call = InitializeMethodCall(MethodIds.Cad_Views_CreateView);

		call.Request.Write(viewportSnapshot);
		call.Request.Write(viewName);

		// There is no response payload, but awaiting still waits until the remote CreateViewAsync
		// has finished.
		await call.CallAsync();
	}

	private static async Task OnCreateViewAsync(ICadViews target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var viewportSnapshot = await request.ReadViewportSnapshotAsync();
		var viewName = request.ReadString();
		await target.CreateViewAsync(viewportSnapshot, viewName);
	}

	/// <inheritdoc />
	public async Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
	{
		using var call = InitializeMethodCall(MethodIds.Cad_Views_ValidateViewName);
		call.Request.Write(name);

		var response = await call.CallAsync();

		// Reply format is a boolean flag, followed by a string only when the name is invalid. A
		// valid name arrives as just true; an invalid one arrives as false followed by the
		// message.
		if (response.ReadBoolean())
		{
			return new ViewNameValidationResult
			{
				IsNameValid = true,
			};
		}

		// Reached only when the flag was false, so the message string is present in the stream.
		var errorMessage = response.ReadString();

		return new ViewNameValidationResult
		{
			IsNameValid = false,
			ErrorMessage = errorMessage,
		};
	}

	private static async Task OnValidateViewNameAsync(ICadViews target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var name = request.ReadString();
		var validationResult = await target.ValidateViewNameAsync(name);

		// The flag is always written first so that the client knows whether an error string
		// follows.
		response.Write(validationResult.IsNameValid);

		if (validationResult.IsNameValid)
		{
			return;
		}

		// A null message is sent as an empty string, so a client always receives a non-null
		// ErrorMessage for an invalid name.
		response.Write(validationResult.ErrorMessage ?? "");
	}

	/// <inheritdoc />
	public event EventHandler<ViewAddedEventArgs>? ViewAdded;

	/// <inheritdoc />
	public event EventHandler<ViewRemovedEventArgs>? ViewRemoved;

	/// <inheritdoc />
	public event EventHandler<ViewChangedEventArgs>? ViewChanged;

	/// <inheritdoc />
	public event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;

	/// <summary>
	/// Configures the remote logic of this type.
	/// </summary>
	/// <param name="logic">The remote logic to configure.</param>
	public static void Configure(IRemoteLogicConfigurator logic)
	{
		// Each Event registration takes the id, subscribe and unsubscribe lambdas, an accessor for
		// the event delegate, a writer for the event data and a reader that rebuilds the args.
		logic.DefineType<ICadViews, RemoteCadViews>()
			.Factory()

			.Method(MethodIds.Cad_Views_GetAllViews, OnGetAllViewsAsync)
			.Method(MethodIds.Cad_Views_CanCreateView, OnCanCreateViewAsync)
			.Method(MethodIds.Cad_Views_CreateView, OnCreateViewAsync)
			.Method(MethodIds.Cad_Views_ValidateViewName, OnValidateViewNameAsync)

			.Event<ViewAddedEventArgs>(MethodIds.Cad_Views_ViewAdded, (target, handler) => target.ViewAdded += handler, (target, handler) => target.ViewAdded -= handler, target => target.ViewAdded,
				(request, args) => request.WriteReference(args.View),
				async (request) => new ViewAddedEventArgs { View = await request.ReadReferenceAsync<ICadView>() })

			.Event<ViewRemovedEventArgs>(MethodIds.Cad_Views_ViewRemoved, (target, handler) => target.ViewRemoved += handler, (target, handler) => target.ViewRemoved -= handler, target => target.ViewRemoved,
				(request, args) => request.WriteReference(args.View),
				async (request) => new ViewRemovedEventArgs { View = await request.ReadReferenceAsync<ICadView>() })

			.Event<ViewChangedEventArgs>(MethodIds.Cad_Views_ViewChanged, (target, handler) => target.ViewChanged += handler, (target, handler) => target.ViewChanged -= handler, target => target.ViewChanged,
				(request, args) =>	// Write side of event - server writes the event args
				{
					// Three values are written: the view reference, the old name and the view's
					// current name. The args reader consumes only the first two.
					request.WriteReference(args.View);
					request.Write(args.OldName);
					// Write the event modofied state
					request.Write(args.View.Name);
				},
				async (request) => new ViewChangedEventArgs			// Read side of event - client reads the event args
				{
					View = await request.ReadReferenceAsync<ICadView>(),
					OldName = request.ReadString()
				},
				(request, target, args) =>		// Read side of event - client modifies its state based on the event
				{
					// The third value, the current name, is read here after the args reader has
					// run, following the writer's order. It is then pushed into the client-side
					// view, which is cast to RemoteCadView.
					var newName = request.ReadString();
					// Update the name of the view to the new value.
					((RemoteCadView)args.View).Name = newName;
				})

			.Event<OpenViewPanelRequestedEventArgs>(MethodIds.Cad_Views_OpenViewPanelRequested, (target, handler) => target.OpenViewPanelRequested += handler, (target, handler) => target.OpenViewPanelRequested -= handler, target => target.OpenViewPanelRequested,
				(request, args) =>	// Write side of event
				{
					// A presence flag precedes the optional rectangle. A null position is written
					// as a single false; otherwise true is followed by Left, Top, Width and Height
					// in that order.
					request.Write(args.PositionOfHoveredElement is not null);
					if (args.PositionOfHoveredElement is { } positionOnVirtualScreen)
					{
						request.Write(positionOnVirtualScreen.Left);
						request.Write(positionOnVirtualScreen.Top);
						request.Write(positionOnVirtualScreen.Width);
						request.Write(positionOnVirtualScreen.Height);
					}
				},
				(request) =>		// Read side of event
				{
					// Mirrors the writer: on false nothing else is read, and on true exactly four
					// doubles are read in the written order.
					var isNotNull = request.ReadBoolean();
					if (!isNotNull)
					{
						return Task.FromResult(new OpenViewPanelRequestedEventArgs { PositionOfHoveredElement = null });
					}

					var left = request.ReadDouble();
					var top = request.ReadDouble();
					var width = request.ReadDouble();
					var height = request.ReadDouble();

					return Task.FromResult(new OpenViewPanelRequestedEventArgs { PositionOfHoveredElement = new WindowPositionOnVirtualScreen { Left = left, Top = top, Width = width, Height = height } });
				});

		// Also registers the nested view proxy type, so one call to this Configure sets up both
		// types.
		RemoteCadView.Configure(logic);

	}
}
