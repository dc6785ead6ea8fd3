using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using ikvm.@internal;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.functions.hof;
using net.sf.saxon.lib;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.sxpath;
using com.weldelia.config;

namespace com.weldelia.functions.extfn 
{
	public class ObjectMap : SystemFunction
	{
		private static CallerID callerID;

		[LineNumberTable(new byte[]
		{
			64, 134, 102, 198, 108, 123, 115, 113, 138, 127, 
			55, 109, 138, 139, 105, 235, 57, 232, 59, 235, 
			83, 114, 136, 127, 5, 120, 100, 144, 98
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Signature("(Lnet/sf/saxon/Configuration;Ljava/lang/Class;Ljava/lang/String;)Ljava/util/Map<Ljava/lang/String;Lnet/sf/saxon/om/Function;>;")]
		public static global::java.util.Map makeMethodMap(global::net.sf.saxon.Configuration config, global::java.lang.Class javaClass, string required)
		{
			// Result map from method name to a function item; a name is absent when no function
			// item could be made for its method.
			global::java.util.Map map = new global::java.util.HashMap();
			global::java.util.Set seen = new global::java.util.HashSet();
			global::java.util.Map filteredMethodMap = new global::java.util.HashMap();
			// Lists the public methods, inherited ones included; the filter below then drops
			// static and synthetic ones.
			global::java.lang.reflect.Method[] methods = javaClass.getMethods(ObjectMap.getCallerID());
			foreach (global::java.lang.reflect.Method method in methods)
			{
				if (global::java.lang.reflect.Modifier.isPublic(method.getModifiers()) && !global::java.lang.reflect.Modifier.isStatic(method.getModifiers()) && !method.isSynthetic())
				{
					string[] names = new string[]
					{
						method.getName(),
						string.Concat(new string[]
						{
							method.getName(),
							"_",
							global::System.Convert.ToString(method.getParameterCount())
						})
					};
					// Each method is offered under its plain name and under name_arity, for
					// example "get" and "get_1" for a one-parameter get, so overloads with
					// different parameter counts stay reachable by the suffixed name.
					foreach (string name in names)
					{
						// When required is non-null only that one name is collected; null collects
						// every name.
						if (required == null || global::java.lang.String.instancehelper_equals(required, name))
						{
							// A name claimed by a second method is dropped for good: it leaves the
							// filtered map but stays in seen, so a third method cannot claim it
							// again.
							if (seen.contains(name))
							{
								filteredMethodMap.remove(name);
							}
							else
							{
								seen.add(name);
								filteredMethodMap.put(name, method);
							}
						}
					}
				}
			}
			global::com.weldelia.config.JavaExtensionLibrary.ensureInitialized();
			global::com.weldelia.config.JavaExtensionLibrary lib = new global::com.weldelia.config.JavaExtensionLibrary((global::com.weldelia.config.ProfessionalConfiguration)config);
			global::net.sf.saxon.sxpath.IndependentContext context = new global::net.sf.saxon.sxpath.IndependentContext(config);
			global::java.util.Iterator iterator = filteredMethodMap.entrySet().iterator();
			while (iterator.hasNext())
			{
				global::java.util.Map.Entry entry = (global::java.util.Map.Entry)iterator.next();
				// A null function item leaves that name out of the result.
				global::net.sf.saxon.om.Function function = ObjectMap.makeFunction(lib, context, javaClass, (global::java.lang.reflect.Method)entry.getValue());
				if (function != null)
				{
					map.put(entry.getKey(), function);
				}
			}
			return map;
		}

		[LineNumberTable(new byte[]
		{
			29, 103, 102, 111, 103, 162, 110, 127, 2, 111, 
			110, 101, 107, 106, 98, 109, 120
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static global::net.sf.saxon.ma.map.MapItem toMap(global::net.sf.saxon.Configuration config, global::net.sf.saxon.value.ObjectValue value, string required)
		{
			object @object = value.getObject();
			global::net.sf.saxon.ma.map.DictionaryMap dictionaryMap = new global::net.sf.saxon.ma.map.DictionaryMap();
			// Without licensed feature 8 or with EXTERNAL_JAVA_OBJECTS off, the result is an empty
			// map, with no method entries and no "this" entry.
			if (!config.isLicensedFeature(8) || !config.getBooleanProperty(global::net.sf.saxon.lib.Feature.EXTERNAL_JAVA_OBJECTS))
			{
				return dictionaryMap;
			}
			global::java.util.Map methodMap = ObjectMap.makeMethodMap(config, global::java.lang.Object.instancehelper_getClass(@object), required);
			global::java.util.Iterator iterator = methodMap.keySet().iterator();
			while (iterator.hasNext())
			{
				string name = (string)iterator.next();
				global::net.sf.saxon.om.Function function = (global::net.sf.saxon.om.Function)methodMap.get(name);
				// The first argument is bound to the wrapped object and the rest stay open, so a
				// method with arity n shows up in the map as a function of n-1 arguments.
				global::net.sf.saxon.om.Sequence[] boundArgs = new global::net.sf.saxon.om.Sequence[function.getArity()];
				boundArgs[0] = value;
				global::net.sf.saxon.functions.hof.CurriedFunction curried = new global::net.sf.saxon.functions.hof.CurriedFunction(function, boundArgs);
				dictionaryMap.initialPut(name, curried);
			}
			// "this" is a zero-arity function that gives back the original ObjectValue, not a copy
			// of it.
			global::net.sf.saxon.expr.Callable callable = new ObjectMap.SelfCallable(value);
			dictionaryMap.initialPut("this", new global::net.sf.saxon.functions.CallableFunction(0, callable, global::net.sf.saxon.type.AnyFunctionType.getInstance()));
			return dictionaryMap;
		}

		[LineNumberTable(new byte[]
		{
			105, 117, 127, 6, 103, 100, 120, 132, 104, 127, 
			4, 98
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static global::net.sf.saxon.om.Function makeFunction(global::com.weldelia.config.JavaExtensionLibrary library, global::net.sf.saxon.expr.StaticContext env, global::java.lang.Class cl, global::java.lang.reflect.Method method)
		{
			try
			{
				global::net.sf.saxon.om.StructuredQName qName = new global::net.sf.saxon.om.StructuredQName("java", "java:" + cl.getName() + "?void=this", method.getName());
				int parameterCount = method.getParameterCount();
				// The target object counts as an extra leading argument, so a two-parameter method
				// gets arity 3.
				int arity = 1 + parameterCount;
				// A leading XPathContext parameter is filled by the processor, not by the caller,
				// so it does not count toward arity.
				if (parameterCount >= 1 && global::java.lang.Object.instancehelper_equals(method.getParameterTypes()[0], global::ikvm.@internal.ClassLiteral<global::net.sf.saxon.expr.XPathContext>.Value))
				{
					arity--;
				}
				global::net.sf.saxon.trans.SymbolicName.F symbolicName = new global::net.sf.saxon.trans.SymbolicName.F(qName, arity);
				return library.getFunctionItem(symbolicName, env);
			}
			catch (global::net.sf.saxon.trans.XPathException staticError)
			{
				// A static error is rethrown as an AssertionError, so callers see an unchecked
				// error instead of an XPathException.
				throw new global::java.lang.AssertionError(staticError);
			}
		}

		[LineNumberTable(new byte[]
		{
			13, 110
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		public virtual global::net.sf.saxon.ma.map.MapItem call(global::net.sf.saxon.expr.XPathContext context, global::net.sf.saxon.om.Sequence[] arguments)
		{
			// Only the first item of the argument is used; a non-ObjectValue item fails this cast.
			global::net.sf.saxon.value.ObjectValue value = (global::net.sf.saxon.value.ObjectValue)arguments[0].head();
			return ObjectMap.toMap(context.getConfiguration(), value, null);
		}

		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		[Modifiers(Modifiers.Private | Modifiers.Static | Modifiers.Synthetic)]
		private static global::net.sf.saxon.om.Sequence returnObject(global::net.sf.saxon.value.ObjectValue value, global::net.sf.saxon.expr.XPathContext context, global::net.sf.saxon.om.Sequence[] arguments)
		{
			return value;
		}

		[LineNumberTable(41)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ObjectMap()
		{
		}

		[Signature("(Ljava/util/Map<Ljava/lang/String;Lnet/sf/saxon/om/Function;>;Ljava/lang/String;)Lnet/sf/saxon/value/SequenceType;")]
		[LineNumberTable(new byte[]
		{
			127, 109, 99, 130, 103, 103, 103, 112, 106
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static global::net.sf.saxon.value.SequenceType getFieldType(global::java.util.Map fields, string name)
		{
			global::net.sf.saxon.om.Function packedMethod = (global::net.sf.saxon.om.Function)fields.get(name);
			if (packedMethod == null)
			{
				return null;
			}
			global::net.sf.saxon.type.FunctionItemType functionType = packedMethod.getFunctionItemType();
			global::net.sf.saxon.value.SequenceType resultType = functionType.getResultType();
			global::net.sf.saxon.value.SequenceType[] argTypes = functionType.getArgumentTypes();
			// Drops the first argument type, which is the bound object, so the type shown is the
			// one seen by callers of the curried entry.
			global::net.sf.saxon.value.SequenceType[] argsWithoutPack = (global::net.sf.saxon.value.SequenceType[])global::java.util.Arrays.copyOfRange(argTypes, 1, argTypes.Length);
			global::net.sf.saxon.type.SpecificFunctionType type = new global::net.sf.saxon.type.SpecificFunctionType(argsWithoutPack, resultType);
			return global::net.sf.saxon.value.SequenceType.makeSequenceType(type, 16384);
		}

		[LineNumberTable(41)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		[Modifiers(Modifiers.Public | Modifiers.Bridge | Modifiers.Synthetic)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual global::net.sf.saxon.om.Sequence __n2a6db8c5ae110059156facf4(global::net.sf.saxon.expr.XPathContext xpc, global::net.sf.saxon.om.Sequence[] sarr)
		{
			return this.call(xpc, sarr);
		}

		internal static CallerID getCallerID()
		{
			// Created lazily on first use; there is no lock, so two threads racing here may each
			// create an instance.
			if (ObjectMap.callerID == null)
			{
				ObjectMap.callerID = new ObjectMap.CallerIdentity();
			}
			return ObjectMap.callerID;
		}

		[SpecialName]
		private sealed class SelfCallable : Callable
		{
			private readonly global::net.sf.saxon.value.ObjectValue value;

			internal SelfCallable(global::net.sf.saxon.value.ObjectValue value)
			{
				this.value = value;
			}

			public Sequence call(XPathContext context, Sequence[] arguments)
			{
				return ObjectMap.returnObject(this.value, context, arguments);
			}
		}

		private sealed class CallerIdentity : CallerID
		{
			internal CallerIdentity()
			{
			}
		}
	}
}
