/*
 * Subclasses create a target, keep it reachable through a GCHandle, then bind it; AllocateHandle
 * must run first. Dispose releases the target's resources and then frees the handle only if it was
 * allocated.
 */
using System.Runtime.InteropServices;

namespace MaterialConversion;

public abstract class ManagedHandleBase<TTarget> : DisposableBase where TTarget : class
{
	private GCHandle handle;

	private TTarget target;

	protected abstract TTarget CreateTarget();

	protected abstract void BindTarget(TTarget target);

	protected abstract void ReleaseTargetResources();

	protected void AllocateHandle()
	{
		target = CreateTarget();
		handle = GCHandle.Alloc(target);
		BindTarget(target);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		ReleaseTargetResources();
		if (handle.IsAllocated)
		{
			handle.Free();
		}
	}
}
