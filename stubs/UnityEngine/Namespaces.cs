// Stand-in for two Unity namespaces that src imports (MenusScreensManager.cs: UnityEngine.SceneManagement;
// Carousel.cs, BaseScrollViewPopulator.cs: UnityEngine.Serialization) without using any of their types.
// A using directive needs the namespace to exist, so each holds one empty internal type and nothing else.
namespace UnityEngine.SceneManagement
{
	static class NamespaceHolder
	{
	}
}

namespace UnityEngine.Serialization
{
	static class NamespaceHolder
	{
	}
}
