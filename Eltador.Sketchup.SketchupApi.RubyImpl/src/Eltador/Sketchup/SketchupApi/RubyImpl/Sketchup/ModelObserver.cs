/*
 * Registers a Ruby subclass of Sketchup::ModelObserver whose callbacks call into .NET, and hands
 * out Ruby objects of that class for IModelObserver implementations. C# runs the static
 * constructor before the first use of the class. The Ruby class is therefore defined the first
 * time GetRubyValue is called, and the Ruby constants Eltador, Sketchup and
 * Sketchup::ModelObserver must already exist by then. Each Ruby callback receives self plus the
 * model. It looks up the .NET observer behind self through Allocator, wraps the model in a new
 * Model and returns nil to Ruby.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

/// <summary>
/// Defines a Ruby class Eltador::ModelObserver that subclasses Sketchup::ModelObserver and
/// forwards each model callback to the .NET IModelObserver bound to the Ruby instance.
/// </summary>
internal static class ModelObserver
{
    /// <summary>
    /// The Ruby class object created in the static constructor. GetRubyValue passes it to
    /// Allocator, so observer objects are built as instances of this class.
    /// </summary>
    private static readonly RubyValue ThisClass;

    static ModelObserver()
    {
        var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
        var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
        var thisParent = RubyApi.Do.rb_const_get(sketchupModule, "ModelObserver");
        ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "ModelObserver", thisParent);

        // The alloc function is set before any instance exists, so every instance of the class,
        // including one made from Ruby with new, is allocated through Allocator for
        // IModelObserver.
        RubyApi.Do.rb_define_alloc_func_safe(ThisClass, new RubyApi.RubyAllocFunc(Allocator<IModelObserver>.Allocate));
        // Each callback is bound as a one-argument Ruby method. The delegate's first parameter
        // receives the Ruby receiver, which is why every handler takes self and model.
        RubyApi.Do.rb_define_method(ThisClass, "onActivePathChanged", new RubyApi.RubyFunc1(OnActivePathChanged));
        RubyApi.Do.rb_define_method(ThisClass, "onPostSaveModel", new RubyApi.RubyFunc1(OnPostSaveModel));
        RubyApi.Do.rb_define_method(ThisClass, "onPreSaveModel", new RubyApi.RubyFunc1(OnPreSaveModel));
        RubyApi.Do.rb_define_method(ThisClass, "onTransactionAbort", new RubyApi.RubyFunc1(OnTransactionAbort));
        RubyApi.Do.rb_define_method(ThisClass, "onTransactionCommit", new RubyApi.RubyFunc1(OnTransactionCommit));
        RubyApi.Do.rb_define_method(ThisClass, "onTransactionEmpty", new RubyApi.RubyFunc1(OnTransactionEmpty));
        RubyApi.Do.rb_define_method(ThisClass, "onTransactionRedo", new RubyApi.RubyFunc1(OnTransactionRedo));
        RubyApi.Do.rb_define_method(ThisClass, "onTransactionStart", new RubyApi.RubyFunc1(OnTransactionStart));
        RubyApi.Do.rb_define_method(ThisClass, "onTransactionUndo", new RubyApi.RubyFunc1(OnTransactionUndo));
    }

    /// <summary>
    /// Returns the Ruby object to pass to a Ruby add_observer or remove_observer call. Allocator is
    /// given both the observer and ThisClass, so the object carries the callbacks defined above.
    /// </summary>
    public static RubyValue GetRubyValue(IModelObserver observer)
    {
        return Allocator<IModelObserver>.Get(observer, ThisClass);
    }

    /// <summary>
    /// Builds a new Model wrapper on every call, so no wrapper is shared between callbacks. The nil
    /// return is the result Ruby sees. The other handlers follow the same pattern.
    /// </summary>
    private static RubyValue OnActivePathChanged(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnActivePathChanged(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnPreSaveModel(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnPreSaveModel(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnPostSaveModel(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnPostSaveModel(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnTransactionAbort(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnTransactionAbort(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnTransactionCommit(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnTransactionCommit(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnTransactionEmpty(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnTransactionEmpty(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnTransactionRedo(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnTransactionRedo(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnTransactionStart(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnTransactionStart(new Model(model));
        return RubyValue.Nil;
    }

    private static RubyValue OnTransactionUndo(RubyValue self, RubyValue model)
    {
        Allocator<IModelObserver>.Get(self).OnTransactionUndo(new Model(model));
        return RubyValue.Nil;
    }
}
