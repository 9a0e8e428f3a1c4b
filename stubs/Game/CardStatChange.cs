// Stand-in only: one stat change a card applies, field = value * multiply + add.
public class CardStatChange
{
    public string component;
    public string field;
    public float multiply = 1f;
    public float add;
}
