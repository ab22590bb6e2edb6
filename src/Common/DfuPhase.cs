namespace OkraDfu.Common;

/// <summary>DFU write phase (for the progress bar).</summary>
public enum DfuPhase
{
    /// <summary>
    /// Idle means no write is active; the others follow the order erase, write, verify.
    /// </summary>
    Idle,
    Erase,
    Write,
    Verify,
}
