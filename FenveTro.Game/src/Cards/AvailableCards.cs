namespace FenveTro.Game.Cards;

public class AvailableCards
{
    static AvailableCards()
    {
        Instance = new();
        // Only non-abstract types two inheritance levels below Card are registered, while the
        // third-level check ignores IsAbstract because && binds tighter than ||.
        var cardTypes = Instance.GetType().Assembly.GetTypes()
            .Where(t => !t.IsAbstract && t.BaseType?.BaseType == typeof(Card) || t.BaseType?.BaseType?.BaseType == typeof(Card));
        
        foreach (var type in cardTypes)
        {
            Card instance = (Card)Activator.CreateInstance(type)!;
            // Add throws on a duplicate Id, so two card types sharing an Id stop the type
            // initializer.
            Instance.Cards.Add(instance.Id, instance);
        }
    }
    
    public static AvailableCards Instance { get; }
    
    public Card Create(ECard card)
    {
        // Throws KeyNotFoundException for an unregistered card. Each call makes a new card of the
        // template's type, so the stored template stays untouched and every card has its own CardId.
        return (Card)Activator.CreateInstance(Cards[card].GetType())!;
    }
    
    public Dictionary<ECard, Card> Cards { get; } = new();
}
