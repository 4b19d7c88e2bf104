namespace EVBERO.CommissionEngine.DummyData.ProfileIntegration;

/// <summary>The users of the profile system, from the dummy-data file.</summary>
public static class UsersIntegration
{
    public static Task<List<UserDto>> GetUsers()
    {
        return Task.FromResult(CommissionDummyData.Data.Users);
    }
}

public class UserDto
{
    public string Username { get; set; }
    public long? Dealer { get; set; }
}
