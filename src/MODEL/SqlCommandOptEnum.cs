/*
 * SELECT is 0; INSERT, UPDATE and DELETE follow as 1, 2 and 3.
 */
namespace Services.MODEL
{
    public enum SqlCommandOptEnum
    {
        SELECT = 0,
        INSERT,
        UPDATE,
        DELETE,
    }
}
