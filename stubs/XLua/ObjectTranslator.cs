// Replacement for xLua's ObjectTranslator (this machine has no xLua): moves values between C# and Lua.
// Types with a generated wrap live in Lua as userdata with the wrap's metatable; other C# objects and
// types are handed to NLua, which reaches their members by reflection. Lua tables become classes filled
// by field name, interfaces through their registered bridges, and Lua functions become delegates
// (out parameters take the values the function returns after its result).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using KeraLua;
using XLua.LuaDLL;
using KLua = KeraLua.Lua;

namespace XLua
{
    public class ObjectTranslatorPool
    {
        private readonly Dictionary<IntPtr, ObjectTranslator> translators = new Dictionary<IntPtr, ObjectTranslator>();

        public static ObjectTranslatorPool Instance { get; } = new ObjectTranslatorPool();

        internal void Add(IntPtr L, ObjectTranslator translator) => translators[L] = translator;

        internal void Remove(IntPtr L) => translators.Remove(L);

        /// <summary>The translator of the state, or of the main state of a coroutine's thread.</summary>
        public ObjectTranslator Find(IntPtr L)
        {
            if (translators.TryGetValue(L, out var translator)) return translator;
            var state = KLua.FromIntPtr(L);
            state.RawGetInteger(LuaRegistry.Index, 1);
            var main = state.ToThread(-1).Handle;
            state.Pop(1);
            return translators.TryGetValue(main, out translator) ? translator : null;
        }
    }

    public class ObjectTranslator
    {
        private const string Helpers = @"
local H = {}
function H.objmeta(meta, methods, getters, setters)
    meta.__xlua_cs = true
    meta.__index = function(obj, k)
        local m = methods[k]
        if m ~= nil then return m end
        local g = getters[k]
        if g ~= nil then return g(obj) end
        return nil
    end
    meta.__newindex = function(obj, k, v)
        local s = setters[k]
        if s == nil then error('no such field: ' .. tostring(k), 2) end
        s(obj, v)
    end
    return meta
end
function H.clsmeta(cls, meta, getters, setters)
    meta.__index = function(t, k)
        local g = getters[k]
        if g ~= nil then return g() end
        return nil
    end
    meta.__newindex = function(t, k, v)
        local s = setters[k]
        if s == nil then rawset(t, k, v) else s(v) end
    end
    return setmetatable(cls, meta)
end
function H.cs(find, typeOf)
    typeof = typeOf
    local function namespace(path)
        return setmetatable({}, { __index = function(t, k)
            local full = path and (path .. '.' .. k) or k
            local v = find(full)
            if type(v) == 'string' then
                luanet.load_assembly(v)
                v = luanet.import_type(full)
            elseif v == nil then
                v = namespace(full)
            end
            rawset(t, k, v)
            return v
        end })
    end
    CS = namespace(nil)
end
return H";

        private readonly LuaEnv env;
        private readonly Dictionary<Type, Action<IntPtr>> wrapLoaders = new Dictionary<Type, Action<IntPtr>>();
        private readonly Dictionary<Type, Func<int, LuaEnv, LuaBase>> bridgeCreators = new Dictionary<Type, Func<int, LuaEnv, LuaBase>>();
        private readonly Dictionary<Type, int> classRefs = new Dictionary<Type, int>();
        private readonly Dictionary<Type, int> metaRefs = new Dictionary<Type, int>();
        private readonly Dictionary<int, object> objects = new Dictionary<int, object>();
        private int nextObjectIndex = 1;
        private int helpersRef;
        private bool referencesLoaded;

        internal ObjectTranslator(LuaEnv env)
        {
            this.env = env;
        }

        public void DelayWrapLoader(Type type, Action<IntPtr> loader) => wrapLoaders[type] = loader;

        public void AddInterfaceBridgeCreator(Type type, Func<int, LuaEnv, LuaBase> creator) => bridgeCreators[type] = creator;

        private KLua Main => env.nlua.State;

        /// <summary>Loads the Lua helpers and defines the global CS table.</summary>
        internal void OpenCS()
        {
            var state = Main;
            state.LoadString(Helpers, "xlua_helpers");
            state.PCall(0, 1, 0);
            helpersRef = state.Ref(LuaRegistry.Index);
            PushHelper(Main.Handle, "cs");
            LuaDLL.Lua.PushCSFunction(Main.Handle, FindClass);
            LuaDLL.Lua.PushCSFunction(Main.Handle, TypeOf);
            state.PCall(2, 0, 0);
        }

        private void PushHelper(IntPtr L, string name)
        {
            var state = KLua.FromIntPtr(L);
            state.RawGetInteger(LuaRegistry.Index, helpersRef);
            state.GetField(-1, name);
            state.Remove(-2);
        }

        private int FindClass(IntPtr L)
        {
            var name = KLua.FromIntPtr(L).ToString(1);
            var type = FindType(name);
            if (type == null && !referencesLoaded)
            {
                // Unity has every script assembly loaded from the start; .NET loads them on first use.
                referencesLoaded = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (var referenced in assembly.GetReferencedAssemblies())
                    {
                        try
                        {
                            System.Reflection.Assembly.Load(referenced);
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }
                }

                type = FindType(name);
            }

            if (type == null) return 0;
            if (!classRefs.ContainsKey(type) && wrapLoaders.TryGetValue(type, out var loader)) loader(L);
            // A type without a wrap is reached through NLua's class proxy, by reflection.
            if (classRefs.TryGetValue(type, out var reference))
            {
                LuaDLL.Lua.lua_getref(L, reference);
            }
            else
            {
                KLua.FromIntPtr(L).PushString(type.Assembly.GetName().Name);
            }

            return 1;
        }

        private static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(name);
                if (type != null) return type;
            }

            return null;
        }

        /// <summary>typeof(CS.Namespace.Type) in scripts: the System.Type of a class.</summary>
        private int TypeOf(IntPtr L)
        {
            var state = KLua.FromIntPtr(L);
            if (state.Type(1) == LuaType.Table)
            {
                state.PushString("UnderlyingSystemType");
                state.RawGet(1);
                return 1;
            }

            if (!(FastGetCSObj(L, 1) is NLua.ProxyType proxy)) return 0;
            PushNLua(L, proxy.UnderlyingSystemType);
            return 1;
        }

        /// <summary>Ends a wrap's Begin*Register: joins the four tables on the stack and keeps the result.</summary>
        internal void EndRegister(IntPtr L, Type type, bool isClass)
        {
            var state = KLua.FromIntPtr(L);
            var top = state.GetTop();
            PushHelper(L, isClass ? "clsmeta" : "objmeta");
            for (var i = 3; i >= 0; i--)
            {
                state.PushCopy(top - i);
            }

            state.PCall(4, 1, 0);
            if (isClass)
            {
                state.PushString("UnderlyingSystemType");
                PushNLua(L, type);
                state.RawSet(-3);
            }
            else
            {
                LuaDLL.Lua.PushCSFunction(L, CollectObject);
                state.SetField(-2, "__gc");
            }

            (isClass ? classRefs : metaRefs)[type] = state.Ref(LuaRegistry.Index);
            state.SetTop(top - 4);
        }

        private int CollectObject(IntPtr L)
        {
            objects.Remove(Marshal.ReadInt32(KLua.FromIntPtr(L).ToUserData(1)));
            return 0;
        }

        private bool HasWrap(IntPtr L, Type type)
        {
            if (metaRefs.ContainsKey(type)) return true;
            if (!wrapLoaders.TryGetValue(type, out var loader)) return false;
            loader(L);
            return metaRefs.ContainsKey(type);
        }

        public void Push(IntPtr L, object o)
        {
            var state = KLua.FromIntPtr(L);
            switch (o)
            {
                case null:
                    state.PushNil();
                    return;
                case bool b:
                    state.PushBoolean(b);
                    return;
                case string s:
                    state.PushString(s);
                    return;
                case float _:
                case double _:
                case decimal _:
                    state.PushNumber(Convert.ToDouble(o));
                    return;
                case LuaBase lb:
                    LuaDLL.Lua.lua_getref(L, lb.luaReference);
                    return;
            }

            var type = o.GetType();
            if (type.IsPrimitive)
            {
                state.PushInteger(Convert.ToInt64(o));
            }
            else if (HasWrap(L, type))
            {
                // Every push takes a new index and a new userdata, even for an object that is
                // already in Lua. xLua reuses the userdata it cached for that object. Here,
                // pushing one object twice gives two userdata that compare unequal in Lua, because
                // objmeta sets no __eq.
                var index = nextObjectIndex++;
                objects[index] = o;
                Marshal.WriteInt32(state.NewUserData(sizeof(int)), index);
                LuaDLL.Lua.lua_getref(L, metaRefs[type]);
                state.SetMetaTable(-2);
            }
            else
            {
                PushNLua(L, o);
            }
        }

        private void PushNLua(IntPtr L, object o)
        {
            env.nlua.Push(o);
            if (L != Main.Handle) Main.XMove(KLua.FromIntPtr(L), 1);
        }

        public object FastGetCSObj(IntPtr L, int index)
        {
            var state = KLua.FromIntPtr(L);
            if (state.Type(index) == LuaType.UserData && state.GetMetaTable(index))
            {
                state.GetField(-1, "__xlua_cs");
                var ours = state.ToBoolean(-1);
                state.Pop(2);
                if (ours) return objects[Marshal.ReadInt32(state.ToUserData(index))];
            }

            state.PushCopy(index);
            if (L != Main.Handle) state.XMove(Main, 1);
            return env.nlua.Pop();
        }

        /// <summary>The Lua value at index as the given C# type; InvalidCastException when it does not fit.</summary>
        internal object GetObject(IntPtr L, int index, Type type)
        {
            var state = KLua.FromIntPtr(L);
            index = state.AbsIndex(index);
            var luaType = state.Type(index);
            if (luaType == LuaType.Nil || luaType == LuaType.None) return type.IsValueType ? Activator.CreateInstance(type) : null;

            if (type == typeof(object))
            {
                switch (luaType)
                {
                    case LuaType.Boolean:
                        return state.ToBoolean(index);
                    case LuaType.Number:
                        return state.IsInteger(index) ? (object)state.ToInteger(index) : state.ToNumber(index);
                    case LuaType.String:
                        return state.ToString(index);
                    case LuaType.Table:
                        return new LuaTable(Reference(state, index), env);
                    case LuaType.UserData:
                        return FastGetCSObj(L, index);
                }
            }
            else if (type == typeof(string) && (luaType == LuaType.String || luaType == LuaType.Number))
            {
                return state.ToString(index);
            }
            else if (type == typeof(bool) && luaType == LuaType.Boolean)
            {
                return state.ToBoolean(index);
            }
            else if (luaType == LuaType.Number && (type.IsPrimitive || type.IsEnum))
            {
                if (type.IsEnum) return Enum.ToObject(type, state.ToInteger(index));
                object number = state.IsInteger(index) ? (object)state.ToInteger(index) : state.ToNumber(index);
                return Convert.ChangeType(number, type);
            }
            else if (luaType == LuaType.Table)
            {
                if (type == typeof(LuaTable)) return new LuaTable(Reference(state, index), env);
                if (type.IsInterface)
                {
                    if (!bridgeCreators.TryGetValue(type, out var creator)) throw new InvalidCastException("no bridge for interface " + type);
                    return creator(Reference(state, index), env);
                }

                if (type.IsArray) return ToArray(L, index, type.GetElementType());
                if (type.IsClass && type.GetConstructor(Type.EmptyTypes) != null) return Fill(L, index, type);
            }
            else if (luaType == LuaType.Function && typeof(Delegate).IsAssignableFrom(type))
            {
                return CreateDelegate(new DelegateBridge(Reference(state, index), env), type);
            }
            else if (luaType == LuaType.UserData)
            {
                var obj = FastGetCSObj(L, index);
                if (type.IsInstanceOfType(obj)) return obj;
            }

            throw new InvalidCastException($"can not assign a Lua {luaType} to {type}");
        }

        private static int Reference(KLua state, int index)
        {
            state.PushCopy(index);
            return state.Ref(LuaRegistry.Index);
        }

        private Array ToArray(IntPtr L, int index, Type elementType)
        {
            var state = KLua.FromIntPtr(L);
            var length = (int)state.RawLen(index);
            var array = Array.CreateInstance(elementType, length);
            for (var i = 0; i < length; i++)
            {
                state.RawGetInteger(index, i + 1);
                array.SetValue(GetObject(L, -1, elementType), i);
                state.Pop(1);
            }

            return array;
        }

        /// <summary>A new object whose public fields take the table's values of the same names.</summary>
        private object Fill(IntPtr L, int index, Type type)
        {
            var state = KLua.FromIntPtr(L);
            var obj = Activator.CreateInstance(type);
            foreach (var field in type.GetFields())
            {
                if (field.IsStatic || field.IsInitOnly) continue;
                state.GetField(index, field.Name);
                if (!state.IsNil(-1)) field.SetValue(obj, GetObject(L, -1, field.FieldType));
                state.Pop(1);
            }

            return obj;
        }

        /// <summary>
        /// A delegate of the given type calling the Lua function: the in parameters are its arguments;
        /// it returns the result first (if any), then each out or ref parameter in order.
        /// </summary>
        private static Delegate CreateDelegate(DelegateBridge bridge, Type delegateType)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var infos = invoke.GetParameters();
            var parameters = infos.Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var ins = parameters.Where((p, i) => !infos[i].IsOut);
            var byRefs = parameters.Where(p => p.IsByRef).ToArray();
            var resultTypes = new List<Type>();
            if (invoke.ReturnType != typeof(void)) resultTypes.Add(invoke.ReturnType);
            resultTypes.AddRange(byRefs.Select(p => p.Type));

            var results = Expression.Variable(typeof(object[]), "results");
            var body = new List<Expression>
            {
                Expression.Assign(results, Expression.Call(Expression.Constant(bridge), typeof(DelegateBridge).GetMethod(nameof(DelegateBridge.Call)),
                    Expression.NewArrayInit(typeof(object), ins.Select(p => Expression.Convert(p, typeof(object)))),
                    Expression.Constant(resultTypes.ToArray()))),
            };
            var offset = invoke.ReturnType == typeof(void) ? 0 : 1;
            for (var i = 0; i < byRefs.Length; i++)
            {
                body.Add(Expression.Assign(byRefs[i], Expression.Convert(Expression.ArrayIndex(results, Expression.Constant(i + offset)), byRefs[i].Type)));
            }

            if (offset == 1) body.Add(Expression.Convert(Expression.ArrayIndex(results, Expression.Constant(0)), invoke.ReturnType));
            return Expression.Lambda(delegateType, Expression.Block(invoke.ReturnType, new[] { results }, body), parameters).Compile();
        }
    }

    /// <summary>A Lua function called from C# with converted arguments and results.</summary>
    public class DelegateBridge : LuaBase
    {
        public DelegateBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        public object[] Call(object[] args, Type[] resultTypes)
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var state = KLua.FromIntPtr(L);
                var oldTop = state.GetTop();
                var errFunc = LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                LuaDLL.Lua.lua_getref(L, luaReference);
                foreach (var arg in args)
                {
                    luaEnv.translator.Push(L, arg);
                }

                if (LuaDLL.Lua.lua_pcall(L, args.Length, resultTypes.Length, errFunc) != 0) luaEnv.ThrowExceptionFromError(oldTop);
                var results = new object[resultTypes.Length];
                for (var i = 0; i < results.Length; i++)
                {
                    results[i] = luaEnv.translator.GetObject(L, errFunc + 1 + i, resultTypes[i]);
                }

                state.SetTop(oldTop);
                return results;
            }
        }
    }
}
