/// <summary>
/// An object that can return to a state it cached earlier.
/// </summary>
public interface IResettableObject {
    void PerformReset();
}
