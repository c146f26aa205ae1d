// Stands in for the package ReactiveUI.Fody (its weaver). Fody loads this in-solution weaver (the app's WeaverFiles
// item, FodyWeavers.xml: <ReactiveUI />) and runs it on the app assembly after it is compiled.
// For each auto-property marked [ReactiveUI.Fody.Helpers.Reactive] on a class that implements ReactiveUI.IReactiveObject
// (a ReactiveObject), the setter
//     set => <Name>k__BackingField = value;
// becomes
//     set => this.RaiseAndSetIfChanged(ref <Name>k__BackingField, value, "Name");
// so it raises PropertyChanging, stores the value and raises PropertyChanged only when the value changed, and
// WhenAnyValue / bindings on the property see the change. The getter and any initializer stay as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody;

public class ModuleWeaver : BaseModuleWeaver
{
    const string ReactiveAttributeName = "ReactiveUI.Fody.Helpers.ReactiveAttribute";
    const string ReactiveObjectInterfaceName = "ReactiveUI.IReactiveObject";

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
        yield return "netstandard";
        yield return "mscorlib";
        yield return "System.Runtime";
    }

    // The attribute lives in the stubs assembly, which the app needs anyway.
    public override bool ShouldCleanReference => false;

    public override void Execute()
    {
        var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
        // TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj reactiveObject, ref TRet backingField, TRet newValue, string propertyName)
        var raiseAndSetIfChanged = extensions.Methods.Single(m =>
            m.Name == "RaiseAndSetIfChanged" && m.GenericParameters.Count == 2 && m.Parameters.Count == 4 &&
            m.Parameters[1].ParameterType.IsByReference);
        var raiseAndSetIfChangedRef = ModuleDefinition.ImportReference(raiseAndSetIfChanged);

        var woven = 0;
        foreach (var type in ModuleDefinition.GetTypes().ToList())
        {
            foreach (var property in type.Properties)
            {
                if (!property.CustomAttributes.Any(a => a.AttributeType.FullName == ReactiveAttributeName))
                    continue;
                if (WeaveProperty(type, property, raiseAndSetIfChangedRef))
                    woven++;
            }
        }
        WriteInfo($"ReactiveUI weaver: {woven} [Reactive] properties woven.");
    }

    bool WeaveProperty(TypeDefinition type, PropertyDefinition property, MethodReference raiseAndSetIfChanged)
    {
        var where = $"{type.FullName}.{property.Name}";
        var setter = property.SetMethod;
        if (type.IsInterface)
        {
            WriteInfo($"[Reactive] on the interface property {where}: nothing to weave.");
            return false;
        }
        if (setter == null)
        {
            WriteInfo($"[Reactive] property {where} has no setter: it cannot change, nothing to weave.");
            return false;
        }
        if (setter.IsStatic || !setter.HasBody)
        {
            WriteWarning($"[Reactive] property {where} is static or abstract: nothing to weave.", setter);
            return false;
        }
        var backingField = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
        if (backingField == null || !IsPlainStore(setter, backingField))
        {
            WriteWarning($"[Reactive] property {where} is not an auto-property: its setter is left as written.", setter);
            return false;
        }
        if (!ImplementsReactiveObject(type))
        {
            // Nothing can raise the notifications on such a class: the property stays a plain auto-property.
            WriteWarning($"[Reactive] property {where}: {type.FullName} does not implement {ReactiveObjectInterfaceName}, so it raises no change notifications; its setter is left as written.", setter);
            return false;
        }

        // The declaring type as seen from inside itself (Foo<T> for a generic class).
        TypeReference self = type;
        FieldReference field = backingField;
        if (type.HasGenericParameters)
        {
            var instance = new GenericInstanceType(type);
            foreach (var parameter in type.GenericParameters)
                instance.GenericArguments.Add(parameter);
            self = instance;
            field = new FieldReference(backingField.Name, backingField.FieldType, instance);
        }

        var call = new GenericInstanceMethod(raiseAndSetIfChanged);
        call.GenericArguments.Add(self);
        call.GenericArguments.Add(property.PropertyType);

        var name = property.Name.Substring(property.Name.LastIndexOf('.') + 1); // explicit implementations: Ns.IFoo.Name
        var oldPoint = setter.DebugInformation.HasSequencePoints ? setter.DebugInformation.SequencePoints[0] : null;
        setter.DebugInformation.SequencePoints.Clear();

        var body = setter.Body;
        body.Instructions.Clear();
        body.ExceptionHandlers.Clear();
        body.Variables.Clear();
        var il = body.GetILProcessor();
        var first = il.Create(OpCodes.Ldarg_0);
        il.Append(first);
        il.Append(il.Create(OpCodes.Ldarg_0));
        il.Append(il.Create(OpCodes.Ldflda, field));
        il.Append(il.Create(OpCodes.Ldarg_1));
        il.Append(il.Create(OpCodes.Ldstr, name));
        il.Append(il.Create(OpCodes.Call, call));
        il.Append(il.Create(OpCodes.Pop));
        il.Append(il.Create(OpCodes.Ret));
        body.InitLocals = false;

        if (oldPoint != null)
        {
            setter.DebugInformation.SequencePoints.Add(new SequencePoint(first, oldPoint.Document)
            {
                StartLine = oldPoint.StartLine,
                StartColumn = oldPoint.StartColumn,
                EndLine = oldPoint.EndLine,
                EndColumn = oldPoint.EndColumn,
            });
        }
        return true;
    }

    // The compiler's auto-property setter: this.<Name>k__BackingField = value; (a setter with more in it, such as
    // one written with the field keyword, is left as written).
    static bool IsPlainStore(MethodDefinition setter, FieldDefinition backingField)
    {
        var code = setter.Body.Instructions.Where(i => i.OpCode != OpCodes.Nop).ToList();
        return code.Count == 4 &&
               code[0].OpCode == OpCodes.Ldarg_0 &&
               code[1].OpCode == OpCodes.Ldarg_1 &&
               code[2].OpCode == OpCodes.Stfld && code[2].Operand is FieldReference f && f.Resolve() == backingField &&
               code[3].OpCode == OpCodes.Ret;
    }

    bool ImplementsReactiveObject(TypeDefinition type)
    {
        var seen = new HashSet<string>();
        var pending = new Stack<TypeReference>();
        pending.Push(type);
        while (pending.Count > 0)
        {
            var reference = pending.Pop();
            if (reference.FullName == ReactiveObjectInterfaceName)
                return true;
            if (!seen.Add(reference.FullName))
                continue;
            TypeDefinition definition;
            try
            {
                definition = reference as TypeDefinition ?? reference.Resolve();
            }
            catch (AssemblyResolutionException)
            {
                definition = null;
            }
            if (definition == null)
                continue;
            foreach (var implementation in definition.Interfaces)
                pending.Push(implementation.InterfaceType.GetElementType());
            if (definition.BaseType != null)
                pending.Push(definition.BaseType.GetElementType());
        }
        return false;
    }
}
