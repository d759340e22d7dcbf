/// <summary>
/// Assembly-level attribute that only stores one integer in Value.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Assembly)]
internal class AssemblyVersionTest : System.Attribute
{
    public int Value { get; set; }

    public AssemblyVersionTest(int valueTest)
    {
        Value = valueTest;
    }
}
