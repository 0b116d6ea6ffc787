/*
 * Generated Razor template that, when executed, writes only a single newline literal.
 */
namespace AppCore {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("RazorTemplatePreprocessor", "2.6.0.0")]
    public class Licensing : LicensingBase {
        public override void Execute() {
            WriteLiteral("\n");
        }
    }
}
