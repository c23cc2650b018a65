namespace Mimenia.SDK
{
    /// <summary> An object that saves itself into T and restores itself from it </summary>
    public interface ISerializable<T>
    {
        T Serialize();
        void Deserialize(T _data);
    }
}
