/*
 * Holds an authenticated account together with its list of characters.
 */
using System.Collections.Generic;

public class ApiAuthenticationResponse
{
    public AuthenticatedAccount account;
    public List<AuthenticatedAccountCharacter> characters;
}
