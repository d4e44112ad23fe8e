/*
 * Declares an empty model class with no members.
 */
namespace AppEvrimex.Model
{
    class SolutionModel
    {
    }
}
