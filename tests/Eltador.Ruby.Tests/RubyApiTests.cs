/*
 * Drives the LibRuby bridge in both directions, with every test body run on the fixture's Ruby
 * thread through ruby.Run. The tests convert Ruby values to .NET and back, call Ruby methods with
 * arguments, blocks and dynamic dispatch, define Ruby classes whose methods are .NET delegates,
 * and wrap .NET objects as Ruby objects. They also check that wrapped objects are freed once both
 * collectors drop them and that exceptions cross each way. The interpreter is shared by the whole
 * class, so classes defined here persist, which is why each test uses its own class names.
 */
using LibRuby;
using System.Runtime.CompilerServices;
using Xunit;

namespace Eltador.Ruby.Tests;

public class RubyApiTests(RubyFixture ruby) : IClassFixture<RubyFixture>
{
    /// <summary>
    /// Shorthand for the API table that the fixture filled through RubyApi.Initialize.
    /// </summary>
    private static IRubyApi Do => RubyApi.Do;

    [Fact]
    public void Ruby_values_convert_to_dotnet() => ruby.Run(() =>
    {
        // The literal covers a short and a 40-character string, small integers, 2**70 (beyond
        // long), floats including 0.0 and 1e300, a symbol, nil, both booleans and two nested
        // arrays.
        var v = (RubyValue[])Do.rb_eval_string("['héllo', 'x' * 40, 42, -7, 2**70, 1.5, 0.0, 1e300, :sym, nil, true, false, [1, 2, 3, 4, 5], [6, 'a']]");
        Assert.Equal("héllo", (string)v[0]);
        Assert.Equal(new string('x', 40), (string)v[1]);
        Assert.Equal(42, (int)v[2]);
        Assert.Equal(-7L, (long)v[3]);
        // 2**70 does not fit a long, so the conversion surfaces Ruby's RangeError as a
        // RubyException instead of truncating.
        Assert.Contains("RangeError", Assert.Throws<RubyException>(() => (long)v[4]).Message);
        Assert.Equal([1.5, 0.0, 1e300], new[] { (double)v[5], (double)v[6], (double)v[7] });
        Assert.Equal(":sym", v[8].ToString());
        Assert.Null((string)v[9]);
        Assert.True((bool)v[10]);
        Assert.False((bool)v[11]);
        Assert.Equal(5, ((RubyValue[])v[12]).Length);
        // ToNative gives an Integer as long, hence 6L, and a String as string.
        Assert.Equal([6L, "a"], ((RubyValue[])v[13]).Select(RubyValue.ToNative));
        Assert.Throws<InvalidCastException>(() => (string)v[2]);
    });

    [Fact]
    public void Dotnet_values_convert_to_ruby() => ruby.Run(() =>
    {
        // The magic comment makes the Ruby literal UTF-8, so equality with the converted "héllo"
        // shows that non-ASCII text crosses intact.
        Assert.True((bool)Do.rb_funcallv(Do.rb_eval_string("# encoding: utf-8\n'héllo'"), "==", (RubyValue)"héllo"));
        RubyValue[] values = [(RubyValue)"hi", (RubyValue)42, (RubyValue)(-3), (RubyValue)long.MaxValue, (RubyValue)2.5, (RubyValue)(RubyId)"sym", (RubyValue)true, (RubyValue)(string)null];
        var array = Do.rb_ary_new_from_values(values.Length, values);
        // long.MaxValue is past Ruby's immediate integer range, yet it must still arrive as the
        // exact number 9223372036854775807.
        Assert.Equal("[\"hi\", 42, -3, 9223372036854775807, 2.5, :sym, true, nil]", (string)Do.rb_funcallv(array, "inspect"));

        var hash = Do.rb_hash_new();
        Do.rb_funcallv(hash, "[]=", (RubyValue)(RubyId)"a", (RubyValue)1);
        // One key is a symbol and the other a string, so both key kinds are stored and read back.
        Do.rb_funcallv(hash, "[]=", (RubyValue)"b", (RubyValue)2);
        Assert.Equal(1, (int)Do.rb_hash_aref(hash, (RubyValue)(RubyId)"a"));
        var seen = new List<string>();
        Do.rb_hash_foreach(hash, (k, v, d) => { seen.Add($"{k}={v}"); return StRetval.Continue; }, RubyValue.Nil);
        // Ruby hashes iterate in insertion order, so the order is fixed, and a symbol key prints
        // with its colon.
        Assert.Equal([":a=1", "b=2"], seen);
    });

    [Fact]
    public void Dotnet_calls_ruby_methods() => ruby.Run(() =>
    {
        var array = Do.rb_eval_string("[]");
        Do.rb_funcallv(array, "push", (RubyValue)1, (RubyValue)2, (RubyValue)3, (RubyValue)4);
        // The two pushes take 4 and 5 arguments; the elements 1 through 9 sum to 45 in the block
        // below.
        Do.rb_funcallv(array, "push", (RubyValue)5, (RubyValue)6, (RubyValue)7, (RubyValue)8, (RubyValue)9);
        var sum = 0;
        Do.rb_block_call(array, "each", 0, [], (arg, data, n, p) => { sum += (int)arg; return RubyValue.Nil; }, RubyValue.Nil);
        Assert.Equal(45, sum);

        dynamic text = new DynamicRubyValue((RubyValue)"abc");
        // A full Ruby collection runs between wrapping "abc" and using it, and the assertions
        // after it need the wrapped string to have survived.
        Do.rb_funcallv(Do.rb_const_get(RubyApi.Object, "GC"), "start");
        Assert.Equal("ABC", (string)text.upcase());
        Assert.False((bool)text.empty_QM());
        Assert.Equal("b", (string)text[1]);
        dynamic obj = new DynamicRubyValue(RubyApi.Object);
        Assert.Equal("Integer", (string)obj.Integer.name);
    });

    [Fact]
    public void Ruby_calls_dotnet_methods() => ruby.Run(() =>
    {
        var calc = Do.rb_define_class("NetCalc", RubyApi.Object);
        Do.rb_define_method(calc, "twice", (self, a) => (RubyValue)((int)a * 2));
        // twice takes a fixed argument, while sum takes Ruby's variadic form (count, argument
        // array, self): 21 * 2 = 42 and 1 + 2 + 3 = 6.
        Do.rb_define_method(calc, "sum", (int n, RubyValue[] args, RubyValue self) => (RubyValue)args.Sum(a => (int)a));
        Do.rb_define_module_method(Do.rb_define_module("NetMod"), "hi", (n, args, self) => (RubyValue)"hi");
        Assert.Equal("[42, 6, \"hi\"]", (string)Do.rb_eval_string("c = NetCalc.new; [c.twice(21), c.sum(1, 2, 3), NetMod.hi].inspect"));

        var thing = Do.rb_define_class("NetThing", RubyApi.Object);
        // With this allocator, NetThing.new raises, as the last assertion checks, so instances
        // come only from Allocator.Get(list, class).
        Do.rb_define_alloc_func_safe(thing, Allocator<List<int>>.Allocate);
        Do.rb_define_method(thing, "count", self => (RubyValue)Allocator<List<int>>.Get(self).Count);
        var list = new List<int> { 1, 2, 3 };
        var value = Allocator<List<int>>.Get(list, thing);
        // The same .NET object and class yield an equal Ruby value, one wrapper per object, and
        // Get(value) returns the original list.
        Assert.Equal(value, Allocator<List<int>>.Get(list, thing));
        Assert.Same(list, Allocator<List<int>>.Get(value));
        Assert.Equal(3, (int)Do.rb_funcallv(value, "count"));
        Assert.Contains("can not be created from ruby", Assert.Throws<RubyException>(() => Do.rb_eval_string("NetThing.new")).Message);
    });

    [Fact]
    public void Wrapped_dotnet_objects_are_released_once_both_sides_drop_them() => ruby.Run(() =>
    {
        var dropped = WrapAndDrop(Do.rb_define_class("NetDropped", RubyApi.Object));
        // At most three rounds of a Ruby collection followed by a .NET one, because the list is
        // freed only after both sides drop it.
        for (var i = 0; i < 3 && dropped.IsAlive; i++)
        {
            Do.rb_funcallv(Do.rb_const_get(RubyApi.Object, "GC"), "start");
            GC.Collect();
        }
        Assert.False(dropped.IsAlive);
    });

    /// <summary>
    /// NoInlining keeps the list and its wrapper inside this frame, so nothing on the caller's
    /// stack still refers to them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference WrapAndDrop(RubyValue rubyClass)
    {
        var list = new List<int> { 1 };
        // The returned Ruby value is discarded, leaving the WeakReference as the only handle the
        // test keeps.
        Allocator<List<int>>.Get(list, rubyClass);
        return new WeakReference(list);
    }

    [Fact]
    public void Exceptions_cross_both_ways() => ruby.Run(() =>
    {
        // The message takes the form "ErrorClass: message".
        Assert.Equal("ArgumentError: bad", Assert.Throws<RubyException>(() => Do.rb_eval_string("raise ArgumentError, 'bad'")).Message);
        Assert.Contains("NoMethodError", Assert.Throws<RubyException>(() => Do.rb_funcallv(RubyValue.Nil, "no_such")).Message);
        Assert.Contains("NameError", Assert.Throws<RubyException>(() => Do.rb_const_get(RubyApi.Object, "NoSuchConstant")).Message);

        var failing = Do.rb_define_class("NetFailing", RubyApi.Object);
        // A .NET exception thrown in a defined method becomes a Ruby exception that Ruby code can
        // rescue. It is also written to the fixture's Log, which received Log.Add at
        // initialization.
        Do.rb_define_method(failing, "fail", self => throw new InvalidOperationException("boom"));
        Assert.Contains("boom", (string)Do.rb_eval_string("begin; NetFailing.new.fail; rescue Exception => e; e.message; end"));
        Assert.Contains(ruby.Log, line => line.Contains("boom"));
        // When Ruby does not rescue it, the exception returns to .NET as a RubyException that
        // still carries the original message.
        Assert.Contains("boom", Assert.Throws<RubyException>(() => Do.rb_funcallv(Do.rb_eval_string("NetFailing.new"), "fail")).Message);
    });
}
