/*
 * Parameterless void callback type; any no-argument void method can be assigned.
 */
namespace QUAREVIA.Framework.Core.Utility.Processing
{
	public delegate void InitializationDelegate();
}
