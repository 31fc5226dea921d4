using Dapper.Contrib.Extensions;


namespace DP900Library
{
    /// <summary>
    /// A race
    /// </summary>
    [Table("Race")]
    public class RaceModel
    {
    }
}
