namespace DataClasses
{
    /// <summary>
    ///     Объект прибора, показанный элементом интерфейса
    /// </summary>
    public interface IParam
    {
        string Description { get; set; }

        int GetObjectId();

        string GetValue();

        void SetValue(string value);
    }
}
