/*
 * Update suspension contract: SuspendUpdates, ResumeUpdates with force defaulting to true, and
 * Update.
 */
namespace Garvanex.Infrastructure.Bindings;

public interface ISupportUpdate
{
    void SuspendUpdates();

    void ResumeUpdates(bool force = true);

    void Update();
}
