using System.Reflection;
using System.Runtime.CompilerServices;
using System;

// Les informations générales relatives à un assembly dépendent de
// l'ensemble d'attributs suivant. Changez les valeurs de ces attributs pour modifier les informations
// associées à un assembly.
[assembly: AssemblyInformationalVersion("1.5.0.2")]
[assembly: AssemblyTitle("Commissaire Sportif")]
[assembly: AssemblyDescription("Application Com& Sport")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("1.5.0.2")]
[assembly: AssemblyFileVersion("1.5.0.2")]
[assembly: AssemblyVersionTest(1234)]

[AttributeUsage(AttributeTargets.Assembly)]
internal class AssemblyVersionTest : Attribute
{
    public int Value { get; set; }

    public AssemblyVersionTest(int valueTest)
    {
        Value = valueTest;
    }
}
