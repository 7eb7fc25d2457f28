/*
 * Declares internal nullable-analysis attributes in the System.Diagnostics.CodeAnalysis namespace.
 * The compiler's nullable flow analysis recognizes them by full name, so code in this assembly can
 * use these annotations. Each type only stores its constructor argument, if it has one, and has no
 * behavior.
 */
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(validOn: AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true)]
    internal sealed class NotNullAttribute : Attribute
    {
        public NotNullAttribute()
        {

        }
    }

    [AttributeUsage(validOn: AttributeTargets.Parameter, AllowMultiple = false)]
    internal sealed class NotNullWhenAttribute : Attribute
    {
        /// <summary>
        /// ReturnValue is the method result under which the annotated parameter is known to be
        /// non-null; for example, true for a Try-style out parameter.
        /// </summary>
        public NotNullWhenAttribute(Boolean returnValue)
        {
            ReturnValue = returnValue;
        }

        public Boolean ReturnValue { get; }
    }

    [AttributeUsage(validOn: AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class MaybeNullAttribute : Attribute
    {
        public MaybeNullAttribute()
        {

        }
    }

    [AttributeUsage(validOn: AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = false)]
    internal sealed class AllowNullAttribute : Attribute
    {
        public AllowNullAttribute()
        {

        }
    }

    [AttributeUsage(validOn: AttributeTargets.Parameter, Inherited = false)]
    internal class DoesNotReturnIfAttribute : Attribute
    {
        /// <summary>
        /// ParameterValue is the argument value for which the method does not return; for example,
        /// false on an assert-style condition parameter.
        /// </summary>
        public DoesNotReturnIfAttribute(Boolean parameterValue)
        {
            ParameterValue = parameterValue;
        }

        public Boolean ParameterValue { get; }
    }
}
