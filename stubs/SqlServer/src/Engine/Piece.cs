// SQL Server stand-in: a piece of translated SQLite text, marked when it is a text-valued operand.
namespace SqlServerStub.Engine
{
    public sealed class Piece
    {
        public string Text;
        public bool IsText;

        public Piece(string text, bool isText = false) { Text = text; IsText = isText; }

        public override string ToString() { return Text; }
    }
}
