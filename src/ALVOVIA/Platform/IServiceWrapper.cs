namespace ALVOVIA.Platform
{
    /// <summary>
    /// A registered service's wrapper, which can set its instance free.
    /// </summary>
    internal interface IServiceWrapper
    {
        void Unset();
    }
}
