/// <summary>
/// The game's own Photon event codes (a byte each; Photon keeps 200 and above for itself).
/// </summary>
public enum NetworkEventType : byte
{
    LoadingLocation = 1,
    PrimarySetup = 2,
    PlayerReadyToPlay = 3,
    MasterPlayerStartTimer = 4,
    MasterPlayerBlockMovePutUp = 5,
    MasterPlayerBlockLaidUp = 6,
    MasterPlayerMoveCompleted = 7,
    PlayerReadyToTransferControl = 8,
    MasterPlayerGameOver = 9,
    PlayerConceded = 10,
    PlayerLeft = 11,
    BrickCollisionSFX = 12
}
