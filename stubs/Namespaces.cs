// Namespaces the scripts name without using anything in them: the JSON helper's and the engine's
// networking one.
namespace SimpleJSON { }
namespace UnityEngine.Networking { }
