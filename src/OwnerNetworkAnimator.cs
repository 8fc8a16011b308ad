using Unity.Netcode.Components;

/// <summary>
/// Lets the owning client, not the server, drive the synced animator state.
/// </summary>
public class OwnerNetworkAnimator : NetworkAnimator
{
    protected override bool OnIsServerAuthoritative()
    {
        return false; // This network animator will be owner authoritative.
    }
}
