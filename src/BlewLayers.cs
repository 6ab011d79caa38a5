/// <summary>
/// The game's user layers, by number. Shapes use 10 and danger shapes 12.
/// </summary>
public enum BlewLayers
{
    Player = 8,
}
