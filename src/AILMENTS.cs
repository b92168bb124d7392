/// <summary>
/// What an avatar can suffer from.
/// </summary>
public enum AILMENTS
{
    NULL,
    SICK,
    FEVER,
    BROKENBONES,
    INVINCIBLE
}

/// <summary>
/// Which bone is broken; 0 to 4 are cast from a random number.
/// </summary>
public enum BROKEN_BONES
{
    HEAD = 0,
    LEFTARM = 1,
    RIGHTARM = 2,
    LEFTLEG = 3,
    RIGHTLEG = 4,
    NULL
}
