/*
 * Contract whose implementers return a base path as a string.
 */
namespace CyreRo.Helpers
{
    public interface IBaseURL
    {
        string GetBasePath();

    }
}
