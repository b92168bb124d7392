/// <summary>
/// What a kid still has to tell the server while offline.
/// </summary>
public enum KidFlagUpdate
{
    STATE_NONE,
    STATE_CREATE,
    STATE_UPDATE,
    STATE_UPDATE_WITH_AVATAR,
    STATE_DELETE
}

/// <summary>
/// Whether the server has received the kid's last change.
/// </summary>
public enum KidFlagSend
{
    STATE_NONE,
    STATE_SEND
}
