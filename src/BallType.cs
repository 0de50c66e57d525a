/// <summary>
/// Ball shape choices; None is the zero default, Flower is 7.
/// </summary>
public enum BallType
{
    None, Circle, Triangle, Diamond, Xshape, Pentagon, Star, Flower,
}
