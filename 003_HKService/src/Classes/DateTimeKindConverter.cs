/*
 * Declares an empty class with no members, so nothing here converts values.
 */
namespace HKService.Classes
{
    class DateTimeKindConverter
    {
    }
}
