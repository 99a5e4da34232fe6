/*
 * Generic void callbacks taking one, two, three, five or seven arguments; any method whose
 * parameter types match the type arguments in order can be assigned to one.
 */
namespace QUAREVIA.Framework.Core.Utility
{
	public delegate void MethodInvoker1<TArg1>(TArg1 arg1);
	public delegate void MethodInvoker2<TArg1, TArg2>(TArg1 arg1, TArg2 arg2);
	public delegate void MethodInvoker3<TArg1, TArg2, TArg3>(TArg1 arg1, TArg2 arg2, TArg3 arg3);
	public delegate void MethodInvoker5<TArg1, TArg2, TArg3, TArg4, TArg5>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5);
	public delegate void MethodInvoker7<TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5, TArg6 arg6, TArg7 arg7);
}
