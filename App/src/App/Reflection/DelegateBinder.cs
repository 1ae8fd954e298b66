/*
 * Fills a type's static fields with delegates, resolving the type and each field's target method
 * from metadata tokens against TargetHandle.
 */
using System;
using System.Reflection;

namespace App.Reflection
{
    internal class DelegateBinder
    {
        /// <summary>
        /// Must hold what the resolvers look tokens up in before BindTypeMembers is called.
        /// </summary>
        internal static object TargetHandle;

        public DelegateBinder()
        {
            PrepareRuntime();
            DependencyWarmer.Instance.WarmUp();
        }

        internal static void BindTypeMembers(int typeToken)
        {
            // For example, typeToken 5 becomes the TypeDef token 0x02000005.
            Type type = TypeResolver.Invoke(TargetHandle, 0x2000000 + typeToken, TypeResolver.ResolveType);
            foreach (FieldInfo fieldInfo in FieldLister.Invoke(type, FieldLister.GetFields))
            {
                // Adding 0x06000000 turns field token 0x04000003 into 0x0A000003, so each method
                // keeps its field's row number; a null target means static fields.
                MethodInfo method = (MethodInfo)MethodResolver.Invoke(TargetHandle, MetadataTokenReader.Invoke(fieldInfo, MetadataTokenReader.GetToken) + 100663296, MethodResolver.ResolveMethod);
                FieldValueSetter.Invoke(fieldInfo, null, (MulticastDelegate)DelegateFactory.Invoke(type, method, DelegateFactory.CreateDelegate), FieldValueSetter.SetValue);
            }
        }

        internal static void InitBinderRuntime() => RuntimeHost.Host.Initialize();
        internal static void PrepareRuntime() => RuntimeHost.Host.Prepare();
        internal static void WarmUpDependencies() => DependencyWarmer.Instance.WarmUp();
    }
}
