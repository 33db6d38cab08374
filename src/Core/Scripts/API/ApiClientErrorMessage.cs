/// <summary>
/// Carries one error text, stored in its public Error field.
/// </summary>
public class ApiClientErrorMessage
{
    public string Error;
}
