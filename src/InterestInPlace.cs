/// <summary>
/// Three ordered levels, Low, Medium and High, with the default values 0, 1 and 2.
/// </summary>
public enum InterestInPlace
{
    Low, Medium, High
}
