using System;
using Mirror;

public class ApiAuthenticator : NetworkAuthenticator
{
    public void SetCredentials(string email, string password)
    {
        throw new NotImplementedException();
    }
}
