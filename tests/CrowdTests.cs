/*
 * Checks that Crowd.TryInteract fails and changes nothing while either side has less than one
 * interaction left, and on success takes one from each side; a null partner only checks and spends
 * the crowd's own count.
 */
using Gameplay;
using Xunit;

public class CrowdTests
{
    [Fact]
    public void TryInteractSpendsAWholeInteractionOfEachSide()
    {
        var crowd = new CrowdController.Crowd(null, false) { InteractionsCountLimit = 1.5f };
        var other = new CrowdController.Crowd(null, false) { InteractionsCountLimit = 0.9f };

        Assert.False(crowd.TryInteract(other));
        Assert.Equal(1.5f, crowd.InteractionsCountLimit);

        other.InteractionsCountLimit = 1f;
        Assert.True(crowd.TryInteract(other));
        Assert.Equal(0.5f, crowd.InteractionsCountLimit, 3);
        Assert.Equal(0f, other.InteractionsCountLimit, 3);

        // After the success above the crowd has 0.5 left, too little even with no partner.
        Assert.False(crowd.TryInteract(null));
        crowd.InteractionsCountLimit = 1f;
        Assert.True(crowd.TryInteract(null));
        Assert.Equal(0f, crowd.InteractionsCountLimit, 3);
    }
}
