/// <summary>
/// Selects a tween kind, from all (0) through look (7).
/// </summary>
public enum iTweenFSMType
{
    all = 0,
    move = 1,
    rotate = 2,
    scale = 3,
    shake = 4,
    position = 5,
    value = 6,
    look = 7,
}
