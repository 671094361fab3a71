/*
 * Declares the shared contract for dispatching a named method call with string arguments.
 */
using MiniJSON;

namespace Aether {
public interface AetherService {
	void messageDispatch(string method, string[] args);
}

} // namespace Aether
