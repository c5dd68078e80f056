/*
 * Parses a brace-based text format from a TextReader into Block trees. Lexer turns characters into
 * tokens: '{', '}', '=', end of input as Type 0, '"' tokens carrying quoted or bare text, and '#'
 * tokens carrying an id. The Parse methods read pairs of the form 'name = value' and 'name { ...
 * }', passing values to ParseUntilEol and nested blocks to a new BlockParser. Nested parsers share
 * one reader, one ParsePosition and one pushback token stack, so a token read ahead by one parser
 * is handed to the next. Errors throw BlockParseException with the last stamped position.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace Seltalia.Evil
{
    public class BlockParseException : Exception 
    {
        public BlockParseException( string msg, int line, int column)
            : base(string.Format("Line {0}, Column {1}: {2}", line, column, msg) )
        {
            this.Line = line;
            this.Column = column;
            this.SimpleMessage = msg;
        }

        public int Column
        {
            get; 
            private set;
        }

        public int Line
        {
            get; 
            private set;
        }

        public string SimpleMessage
        {
            get;
            private set;
        }
    }

    public class BlockParser
    {
        /// <summary>
        /// Includes '\0' because Next returns it at end of input, so end of input lexes as a Type 0
        /// token, which ends the parse loops.
        /// </summary>
        private const string SYMBOL = "{}=" + "\0";
        /// <summary>
        /// Skipped between tokens in normal mode, and it also ends a bare literal, so "a b" lexes
        /// as two tokens.
        /// </summary>
        private const string IGNORE = "\r\n\t ";

        /// <summary>
        /// Snapshot taken by StampPosition; errors report this rather than the live position in pp.
        /// </summary>
        private int errorLine;
        private int errorColumn;
        TextReader r;
        /// <summary>
        /// Pushback stack: Lexer pops from it before reading from the reader, in either lexing
        /// mode.
        /// </summary>
        Stack<Token> tokenBuffer;
        /// <summary>
        /// Shared with nested parsers; lines count from 0, and the column resets to 0 at each
        /// newline.
        /// </summary>
        ParsePosition pp = new ParsePosition();

        /// <summary>
        /// Type is a symbol char, 0 at end, '"' for text, or '#' for an id; a '"' token has null
        /// Data when a value line was empty or held only a comment.
        /// </summary>
        struct Token
        {
            internal char Type;
            internal string Data;

            public override string ToString()
            {
                // A symbol prints as its character and text prints quoted, e.g. Data "fov" gives
                // "\"fov\"".
                return Data == null ? string.Empty + this.Type : string.Format("\"{0}\"", Data);
            }
        }
        class ParsePosition {
            public int line;
            public int column;
        }

        [DebuggerStepThrough]
        public BlockParser(TextReader r)
        {
            this.r = r;
            this.tokenBuffer = new Stack<Token>();
        }

        /// <summary>
        /// Reuses the caller's reader, position and pushback stack, so tokens consumed here are
        /// gone for the caller as well.
        /// </summary>
        private BlockParser( TextReader r, ParsePosition pp, Stack<Token> tokenBuffer ) : this(r)
        {
            this.pp = pp;
            this.tokenBuffer = tokenBuffer;

            this.StampPosition();
        }

        // Parse while stuck in the root level inside braces, return as they are encountered.
        // Warning: a weird state machine, cannot be a normal enumerator easily:
        public IEnumerable<Block> ParseChildren()
        {
            // Lazy: nothing is read until the caller advances, and each block is fully parsed
            // before it is yielded, so the reader sits just past that property when the caller
            // receives it.
            Token token;

            string id = this.ReadId( out token );

            while ( token.Type != 0 )
            {
                // Syntax error:
                if ( token.Type != '"' )
                {
                    // Error always throws, so the lines below run only for a '"' token.
                    Error("Expected a property name but got {0}", token.Type);
                }

                string property = token.Data;

                token = this.Lexer();

                // "fov = 9"
                if ( token.Type == '=' )
                {
                    yield return this.ParseUntilEol().ToBlock().Named(property);
                }
                // "properties { ... }"
                else
                {
                    // Put back for looping:
                    this.tokenBuffer.Push(token);

                    // The nested parser's ParseBuilder first reads the pushed-back token, e.g. '{'
                    // or a quoted value.
                    BlockParser p = new BlockParser( r, pp, tokenBuffer );

                    // Recursively parse the properties block:
                    yield return p.Parse().Named(property);
                }

                /////
                // Move to the next position:
                /////
                token = this.Lexer();
            }

            yield break;
        }

        /// <summary>
        /// With stopAtChildCount = 2, parsing stops right after the second child is added, leaving
        /// the rest of the input unread; -1 reads to the end.
        /// </summary>
        public Block ParseTopLevel(int stopAtChildCount = -1)
        {
            return this.ParseBuilderTopLevel(stopAtChildCount).ToBlock();
        }

        private Block.BlockBuilder ParseBuilderTopLevel(int stopAtChildCount)
        {
            Token token;
            string id = this.ReadId(out token);

            // Create the Root Block:
            Block.BlockBuilder root = new Block.BlockBuilder(Block.Empty.WithId(id));

            while ( token.Type != 0 )
            {
                // Syntax error:
                if ( token.Type != '"' )
                {
                    Error("Expected a property name but got {0}", token.Type);
                }

                string property = token.Data;

                token = this.Lexer();

                // "fov = 9"
                if ( token.Type == '=' )
                {
                    root = root.Add(property, this.ParseUntilEol());
                }
                // "properties { ... }"
                else
                {
                    // Put back for looping:
                    this.tokenBuffer.Push(token);

                    root = root.Add(property, new BlockParser( r, pp, tokenBuffer ).ParseBuilder());
                }

                // The check runs before the next token is read, so nothing past the last counted
                // property is consumed.
                if (stopAtChildCount != -1 && root.Children.Count() >= stopAtChildCount)
                    break;

                /////
                // Move to the next position:
                /////
                token = this.Lexer();
            }

            return root;
        }

        public Block Parse()
        {
            return this.ParseBuilder().ToBlock();
        }

        /// <summary>
        /// Accepts an optional #id# followed by a quoted or bare value, end of input (giving Null),
        /// or a '{' ... '}' block of properties.
        /// </summary>
        private Block.BlockBuilder ParseBuilder()
        {
            Token token;
            string id = this.ReadId( out token );

            // When property has no block, like "player = "koshmaar"":
            if ( token.Type == '"' )
            {
                Block block = Block.Simple(token.Data);
                return new Block.BlockBuilder(block.WithId(id));
            }
            // When property has no block, like "player1 = ":
            else if ( token.Type == 0 )
            {
                return new Block.BlockBuilder(Block.Null.WithId(id));
            }
            // Syntax error:
            else if ( token.Type != '{' )
            {
                Error("Expected {0} or a literal but got '{1}'", "{", token.Type);
            }

            // Create an ember block:
            Block.BlockBuilder b = new Block.BlockBuilder(Block.Empty.NeverSimple().WithId(id));

            // If input ends inside the block, Lexer returns Type 0, which fails the '"' check and
            // throws.
            while ( true )
            {
                token = this.Lexer();

                // End of block:
                if ( token.Type == '}' )
                {
                    return b;
                }
                // Syntax error:
                else if ( token.Type != '"' )
                {
                    Error("Expected name of a property but got '{0}'", token.Type );
                }

                string property = token.Data; // token should be either a word or a string

                token = this.Lexer();

                // evaluate assignment?
                if ( token.Type == '=' )
                {
                    b = b.Add(property, this.ParseUntilEol());
                }
                // recurse inner-block:
                else
                {
                    this.tokenBuffer.Push(token); // Put back

                    // The pushed-back token is the first one the nested parser reads, whether it
                    // is '{', '#' or a value.
                    b = b.Add(property, new BlockParser( r, pp, tokenBuffer ).ParseBuilder());
                }
            }
        }

        // Parse until the next end-of-line, ignoring whitespace on the way,
        // Might throw an exception here, since the file format just doesn't allow this in every case, for example
        // foo { bar = a b c } is not allowed, since they are actually three properties
        private Block.BlockBuilder ParseUntilEol()
        {
            // In line mode, spaces and '\r' are skipped but tabs are not; a tab starts a literal
            // and is trimmed away later.
            Token token = this.Lexer(stopAtEolAndIgnoreSpace: true);

            string id = null;
            // Allows an id before the value, e.g. "x = #a# 5".
            if ( token.Type == '#' )
            {
                id = token.Data;
                token = this.Lexer(stopAtEolAndIgnoreSpace: true);
            }


            // This can only happen if there is NO value...
            // player1 = { position {x = 10 y = 20 }} 
            if ( token.Type == '{' )
            {
                // Put back for looping:
                this.tokenBuffer.Push( token );

                // A braced block can be the value of an assignment, e.g. "player1 = { ... }"; the
                // id read above is applied to it.
                BlockParser p = new BlockParser( this.r, pp, tokenBuffer);
                return p.ParseBuilder().WithId(id);
            }
            // walls = 
            else if ( token.Type == '}' || token.Type == 0 )
            {
                // Put back for looping:
                this.tokenBuffer.Push( token );

                // The '}' or end-of-input token is pushed back so the enclosing loop still sees
                // it, and the value becomes Null.
                return new Block.BlockBuilder(Block.Null.WithId(id));
            }
            // only allow "'s
            else if ( token.Type != '"' )
            {
                // Reached for a second '=', as in "a = = 3".
                Error("Expected simple string value");
            }



            // Data is null when the line ended, or held only a comment, before any value.
            return new Block.BlockBuilder(Block.Simple(token.Data).WithId(id));
        }

        /// <summary>
        /// Reads one token; if it is a #id#, returns its text and replaces the token with the one
        /// that follows it.
        /// </summary>
        private string ReadId( out Token token)
        {
            token = this.Lexer();
            string id = null;
            
            if ( token.Type == '#' )
            {
                id = token.Data;
                token = this.Lexer();
            }

            return id;
        }

        private void ErrorNoStamp(string msg, params object [] args)
        {
            // Uses the last stamp, so an unterminated quote, id or block comment reports the
            // position where it began, because Quote, Id and MultiLineComment stamp on entry.
            throw new BlockParseException(string.Format(msg, args), errorLine, errorColumn);
        }

        private void Error( string msg, params object [] args )
        {
            // Stamps the current position first, pointing at where lexing stopped.
            this.StampPosition();
            this.ErrorNoStamp(msg, args);
        }

        /// <summary>
        /// With a null eofMsg, end of input returns '\0'; otherwise it throws using the last
        /// stamped position.
        /// </summary>
        private char Next( string eofMsg, params object [] eofMsgArgs)
        {
            int c = r.Read();

            if ( c == -1 )
            {
                if(eofMsg != null)
                    this.ErrorNoStamp(eofMsg, eofMsgArgs);
                else
                    return '\0';
            }   

            // assume all non-Windows line-endings for now
            if ( c == (int)'\n' )
            {
                // Only '\n' counts as a line break; the '\r' of a "\r\n" pair just advances the
                // column.
                pp.line++;
                pp.column = 0;
            }
            else
            {
                pp.column++;
            }
            
            return (char)c;  
        }

        private void StampPosition()
        {
            errorLine = pp.line;
            errorColumn = pp.column;    
        }

        private Token Lexer()
        {
            return Lexer(false);
        }

        private Token Lexer(bool stopAtEolAndIgnoreSpace)
        {
            // there are property names in the buffer
            if ( tokenBuffer.Any() )
            {
                // A pushed-back token is returned as it is, even in line mode.
                return tokenBuffer.Pop();
            }

            Token tok = default(Token);

            StampPosition();

            char c;
            while ( true )
            {
                // End of input comes back as '\0', which matches SYMBOL and becomes a Type 0
                // token.
                c = Next(null);

                // check for symbol
                if ( SYMBOL.Contains(c) )
                {
                    tok.Type = c;
                    return tok;
                }
                // skip these
                else if (!stopAtEolAndIgnoreSpace && IGNORE.Contains(c) )
                {
                    continue;
                }
                else if (stopAtEolAndIgnoreSpace)
                {
                    if( c == (char)' ' || c == (char)'\r' )
                        continue;
                }

                if(c == (char)'\n' && stopAtEolAndIgnoreSpace)
                {
                    // In line mode a newline before any value gives an empty '"' token, meaning
                    // "no value".
                    tok.Type = '"';
                    return tok;
                }

                // quote
                if ( c == '"' )
                {
                    tok.Type = '"';
                    tok.Data = Quote();
                    return tok;
                }
                // id
                else if ( c == '#' )
                {
                    tok.Type = '#';
                    tok.Data = Id();
                    return tok;
                }

                // check for comments
                if ( c == '/' && r.Peek() == '/' )
                {
                    // Comment consumes the rest of the line, so in line mode the value is empty;
                    // in normal mode lexing continues on the next line.
                    Comment();
                    if ( stopAtEolAndIgnoreSpace )
                    {
                        tok.Type = '"';
                        return tok;
                    }
                }
                else if ( c == '/' && r.Peek() == '*' )
                {
                    MultiLineComment();
                }
                else
                {
                    break;
                }
            }

            tok.Type = '"';
            // Literal receives c, since it has already been consumed by Next.
            tok.Data = Literal(c, stopAtEolAndIgnoreSpace);

            return tok;
        }

        private void Comment()
        {
            // ReadLine consumes through the newline without going through Next, so the position is
            // advanced here.
            r.ReadLine();
            pp.column = 0;
            pp.line++;
        }

        private string Id()
        {
            StampPosition();

            StringBuilder sb = new StringBuilder();

            while (true)
            {
                // A missing closing '#' throws; "\#" inside the id becomes a literal '#'.
                char c = Next("No closing # found to end id");

                // closing # found;
                if ( c == '#' )
                    break;
                // escaped opening #
                else if ( c == '\\' && r.Peek() == '#' )
                {
                    sb.Append('#');
                    r.Read(); // consume the peeked symbol
                }
                // else, append as-is
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns whether a newline was crossed, which Literal uses to end a value in line mode.
        /// </summary>
        private bool MultiLineComment()
        {
            StampPosition();

            // Return value specifies whether or not a NewLine was encountered
            bool encounteredNewLine = false;
            while (true)
            {
                char c = Next("No */ found to end comment");

                encounteredNewLine |= (c == '\n');

                if ( c == '*' && r.Peek() == '/' )
                {
                    r.Read(); // consume the peeked symbol

                    return encounteredNewLine;
                }
            }
        }

        private string Quote()
        {
            StampPosition();

            StringBuilder sb = new StringBuilder();

            while ( true )
            {
                // "\"" inside the quotes becomes '"'; any other backslash is kept as it is.
                char c = Next("No closing \" found to end literal");

                // closing " found
                if ( c == '"' )
                    break;
                // escaped opening "
                else if ( c == '\\' && r.Peek() == '"' )
                {
                    sb.Append('"');
                    r.Read(); // consume the peeked symbol
                }
                // else, append as-is
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Peeks before consuming, so the stop character is left in the reader for the next Lexer
        /// call.
        /// </summary>
        private string Literal(char firstChar, bool stopAtEol)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(firstChar);

            // In normal mode a bare word ends at whitespace; in line mode it runs to a symbol or
            // the end of the line, e.g. "x = a b c" gives "a b c".
            var stopChars = SYMBOL + (!stopAtEol ? IGNORE : "\r\n");

            char lastChar = firstChar;
            while ( true )
            {
                int p = r.Peek();
                // End of input maps to '\0', which is in SYMBOL, so the literal ends there.
                char c = p == -1 ? (char)0 : (char)(ushort)p;

                if ( stopChars.Contains( c ) )
                    return !stopAtEol ? sb.ToString() : sb.ToString().Trim();

                // consume the peek
                Next(null);

                p = r.Peek();
                char next = p == -1 ? (char)0 : (char)(ushort)p;

                // comments must always be preceeded by whitespace
                if ( lastChar == ' ' && c == '/' && next == '/' )
                {
                    Comment();
                    return !stopAtEol ? sb.ToString() : sb.ToString().Trim();
                }

                if ( c == '/' && next == '*' )
                {
                    if(MultiLineComment())
                    { // Since a new line was encountered:
                        if(stopAtEol)
                            return sb.ToString().Trim();
                    }
                }
                else
                {
                    sb.Append(c);
                    lastChar = c;
                }
            }
        }
    }
}
