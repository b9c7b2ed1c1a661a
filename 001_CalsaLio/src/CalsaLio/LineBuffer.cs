/*
 * Holds program lines in ascending line-number order, with a cursor made of a line index and a
 * unit index within that line, which walks them unit by unit. Lookups by line number go through
 * jumpTable, an array indexed by number that holds each line's list position. rehashLines builds
 * it on demand, and the methods that change the set of lines set it to null so the next lookup
 * rebuilds it. addLine keeps the sorted order that rehashLines, renumber and the range deletions
 * rely on. getCodeRef and setCodeRef save and restore the cursor position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaLio
{
    public class LineBuffer
    {
        private IndexableLinkedList<Line> lines;
        /// <summary>
        /// Position in the list, not a line number; it equals the line count when the cursor is
        /// past the end.
        /// </summary>
        private int currentLine;
        private int currentLineUnit;
        /// <summary>
        /// Indexed by line number; -1 marks a number with no line, and null means the table must be
        /// rebuilt.
        /// </summary>
        private int[] jumpTable;

        public LineBuffer()
        {
            lines = new IndexableLinkedList<Line>();
            currentLine = 0;
            currentLineUnit = 0;
            jumpTable = null;
        }

        /// <summary>
        /// The new buffer gets its own list and jump table but holds the same Line objects, so a
        /// change made to a line through one buffer, such as renumber, shows in the other.
        /// </summary>
        public LineBuffer copy()
        {
            LineBuffer copy = new LineBuffer();
            copy.currentLine = currentLine;
            copy.currentLineUnit = currentLineUnit;
            if(jumpTable != null)
            {
                copy.jumpTable = (int[]) jumpTable.Clone();
            }
            copy.lines = new IndexableLinkedList<Line>();
            for(int i = 0; i < lines.List.Count; i++)
            {
                copy.lines.List.AddLast(lines.List.ElementAt(i));
            }
            copy.rehashLines();
            return copy;
        }

        /// <summary>
        /// Uses the given list as the backing list without checking its order; the jump table is
        /// left for the first lookup to build.
        /// </summary>
        public LineBuffer(LinkedList<Line> lines)
        {
            this.lines = new IndexableLinkedList<Line>();
            this.lines.List = lines;
            currentLine = 0;
            currentLineUnit = 0;
            jumpTable = null;
        }

        public void deleteAll()
        {
            lines = new IndexableLinkedList<Line>();
            currentLine = 0;
            currentLineUnit = 0;
            jumpTable = null;
        }

        public LinkedList<Line> getLines()
        {
            return lines.List;
        }

        /// <summary>
        /// Leaves the unit index at the unit count of the last line, one past its final unit.
        /// </summary>
        public void gotoEnd()
        {
            if (lines != null && lines.Count > 0)
            {
                currentLine = lines.Count - 1;
                currentLineUnit = lines.List.ElementAt(currentLine).getNumUnits();
            }
        }

        /// <summary>
        /// Only the cursor is captured; control, from, to and step are left null.
        /// </summary>
        public CodeRef getCodeRef()
        {
            CodeRef reference = new CodeRef();
            reference.line = this.currentLine;
            reference.unit = this.currentLineUnit;
            reference.control = null;
            reference.from = null;
            reference.to = null;
            reference.step = null;
            return reference;
        }

        public void setCodeRef(CodeRef reference)
        {
            this.currentLine = reference.line;
            this.currentLineUnit = reference.unit;
        }

        /// <summary>
        /// Ignores null or empty lines and numbers below 1. A line with an existing number replaces
        /// that line; otherwise it goes in at the position that keeps the list sorted.
        /// </summary>
        public void addLine(Line line)
        {
            if (line == null || line.getNumUnits() == 0)
                return;

            int num = line.getLineNumber();
            // Cleared even when the line is then rejected for its number.
            jumpTable = null;

            if (num < 1)
                return;

            if (lines == null)
            {
                lines = new IndexableLinkedList<Line>();
                lines.List.AddLast(line);
                return;
            }

            if (lines.Count == 0)
            {
                lines.List.AddLast(line);
                return;
            }

            // Front and back are checked first, so lines added in order never reach the scan.
            if (num < lines.List.First().getLineNumber())
            {
                lines.List.AddFirst(line);
                return;
            }

            if (num > lines.List.Last().getLineNumber())
            {
                lines.List.AddLast(line);
                return;
            }

            // Example with numbers 10, 20, 30 and a new 25: the loop passes 10 and 20, then at
            // index 2 finds 20 < 25 < 30 and inserts before 30.
            int prevNum = 0;
            for(int i = 0; i < lines.Count; i++)
            {
                if(lines.List.ElementAt(i).getLineNumber() == num)
                {
                    lines.setAt(i, line);
                    return;
                }

                if(num > prevNum && num < lines.List.ElementAt(i).getLineNumber())
                {
                    lines.insertAt(i, line);
                    return;
                }

                prevNum = lines.List.ElementAt(i).getLineNumber();
            }
            Env.error(34, "Line = " + num);
        }

        public int getCurrentLineIndex()
        {
            return currentLine;
        }

        public Line getCurrentLine()
        {
            if (!isAtEnd())
                return lines.List.ElementAt(currentLine);
            else
                return null;
        }

        public int getCurrentLineNumber()
        {
            if (!isAtEnd())
                return lines.List.ElementAt(currentLine).getLineNumber();
            else
                return -1;
        }

        public int getCurrentLineUnitIndex()
        {
            return currentLineUnit;
        }

        public void setCurrentLineIndex(int currentLine)
        {
            this.currentLine = currentLine;
        }

        public void setCurrentLineUnitIndex(int currentLineUnit)
        {
            this.currentLineUnit = currentLineUnit;
        }

        /// <summary>
        /// Replaces the backing list and moves the cursor to the first unit of the first line.
        /// </summary>
        public void setLines(LinkedList<Line> lines)
        {
            this.lines.List = lines;
            jumpTable = null;
            firstLine();
        }

        public void setLine(Line line)
        {
            LinkedList<Line> temp = new LinkedList<Line>();
            temp.AddFirst(line);
            lines.List = temp;
            jumpTable = null;
            firstLine();
        }

        public void firstLine()
        {
            currentLine = 0;
            currentLineUnit = 0;
        }

        public void rehashLines()
        {
            jumpTable = null;

            if (lines.Count == 0)
                return;

            // The last line has the highest number because the list is sorted, so it sizes the
            // table: numbers 10 and 20 give 21 slots, with [10]=0 and [20]=1. If the highest
            // number is 0 or less, the table stays null.
            int maxNum = lines.List.Last().getLineNumber();
            if (maxNum > 0)
            {
                jumpTable = new int[maxNum + 1];
                for (int i = 0; i < jumpTable.Length; i++)
                    jumpTable[i] = -1;

                for (int i = 0; i < lines.Count; i++)
                {
                    jumpTable[lines.List.ElementAt(i).getLineNumber()] = i;
                }
            }
        }

        /// <summary>
        /// Numbers the lines start, start+increment and so on in list order, changing each Line in
        /// place, and returns a table from old number to new number.
        /// </summary>
        public int[] renumber(int start, int increment)
        {
            if (jumpTable == null)
                rehashLines();

            if (jumpTable == null)
                return new int[0];

            int[] newNumbers = (int[])jumpTable.Clone();

            int n = start;
            for (int i = 0; i < lines.Count; i++)
            {
                Line line = lines.List.ElementAt(i);
                int num = line.getLineNumber();
                newNumbers[num] = n;

                line.setLineNumber(n);
                n += increment;
            }

            // The old table is keyed by the old numbers, so it is rebuilt for the new ones.
            rehashLines();

            return newNumbers;
        }

        public int[] renumber(int start)
        {
            return renumber(start, 10);
        }

        public int[] renumber()
        {
            return renumber(10, 10);
        }

        public int[] countOperations(int opcode, bool eachOccurrence)
        {
            firstLine();
            LinkedList<int> lineNumbers = new LinkedList<int>();
            while (!isAtEnd())
            {
                LineUnit unit = getCurrentUnit();
                if (unit.getPrimaryOp() == opcode)
                {
                    if (eachOccurrence)
                        lineNumbers.AddLast(getCurrentLineNumber());
                    else
                    {   if(lineNumbers.Contains(getCurrentLineNumber()) == false)
                            lineNumbers.AddLast(getCurrentLineNumber());
                    }
                }
                nextUnit();
            }
            if(lineNumbers.Count == 0)
                return null;
            int[] lineArray = new int[lineNumbers.Count];
            for (int i = 0; i < lineArray.Length; i++)
                lineArray[i] = lineNumbers.ElementAt(i);
            return lineArray;
        }

        /// <summary>
        /// Moves by list position rather than line number; a position past the last line goes to
        /// Env.error 196.
        /// </summary>
        public void gotoLineIndex(int i)
        {
            if (lines != null && i < lines.Count)
            {
                currentLine = i;
                currentLineUnit = 0;
            }
            else
                Env.error(196, "Line = " + i);
        }

        /// <summary>
        /// Returns null for numbers below 1, for numbers above the highest, and for numbers with no
        /// line.
        /// </summary>
        public Line getLine(int num)
        {
            if (num < 1)
                return null;

            if (jumpTable == null)
                rehashLines();

            if (jumpTable == null || num >= jumpTable.Length)
                return null;

            if (jumpTable[num] < 0)
                return null;

            return lines.List.ElementAt(jumpTable[num]);
        }

        /// <summary>
        /// Moves to unit 0 of the line with this number. The unit index is reset before the number
        /// is checked, and a number outside the table goes to Env.error 196 without moving the line
        /// index.
        /// </summary>
        public void gotoLine(int num)
        {
            if (jumpTable == null)
                rehashLines();

            currentLineUnit = 0;
            if (jumpTable == null || num < 0 || num >= jumpTable.Length)
            {
                Env.error(196, "Line = " + num);
                return;
            }
            if (jumpTable[num] < 0 || jumpTable[num] >= jumpTable.Length)
                Env.error(196, "Line = " + num);
            currentLine = jumpTable[num];
        }

        /// <summary>
        /// Removes the line with this number, if there is one, and moves the cursor to the start;
        /// with no match nothing changes.
        /// </summary>
        public void deleteLine(int num)
        {
            for (int i = 0; i < lines.Count; i++)
                if (lines.List.ElementAt(i).getLineNumber() == num)
                {
                    jumpTable = null;
                    lines.removeAt(i);
                    firstLine();
                    return;
                }
        }

        /// <summary>
        /// Removes lines numbered from through to, inclusive; sorted order lets it stop at the
        /// first number past to. The cursor is not moved.
        /// </summary>
        public void deleteLineRange(int from, int to)
        {
            int i = 0;
            jumpTable = null;
            while (i < lines.Count)
            {
                int num = lines.List.ElementAt(i).getLineNumber();
                if (num >= from && num <= to)
                    lines.removeAt(i);
                else
                {
                    if (num > to)
                        return;
                    i++;
                }
            }
        }

        /// <summary>
        /// Scans the whole list, removing each line numbered from or above.
        /// </summary>
        public void deleteFromLine(int from)
        {
            int i = 0;
            jumpTable = null;
            while (i < lines.Count)
            {
                int num = lines.List.ElementAt(i).getLineNumber();
                if (num >= from)
                    lines.removeAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Removes lines from the front until it reaches the first number above to.
        /// </summary>
        public void deleteToLine(int to)
        {
            int i = 0;
            jumpTable = null;
            while (i < lines.Count)
            {
                int num = lines.List.ElementAt(i).getLineNumber();
                if (num > to)
                    break;
                lines.removeAt(i); 
            }
        }

        /// <summary>
        /// Lowest and highest numbers as [first, last], or null when there are no lines.
        /// </summary>
        public int[] getLineNumberRange()
        {
            if (lines == null)
                return null;

            if (lines.Count == 0)
                return null;

            int[] bounds = new int[2];
            bounds[0] = lines.List.ElementAt(0).getLineNumber();
            bounds[1] = lines.List.Last().getLineNumber();
            return bounds;
        }

        public bool isAtEnd()
        {
            if (lines == null)
                return true;
            if (lines.Count == 0)
                return true;
            if (currentLine >= lines.Count)
                return true;
            return false;
        }

        public void nextLine()
        {
            if (!isAtEnd())
            {
                currentLine++;
                currentLineUnit = 0;
            }
        }

        public void firstUnit()
        {
            currentLineUnit = 0;
        }

        /// <summary>
        /// Steps to the next unit of the current line, or to unit 0 of the next line after the last
        /// unit; callers test isAtEnd between steps, as countOperations does.
        /// </summary>
        public void nextUnit()
        {
            // With no lines, resets the unit index and sets the line index to 1; isAtEnd already
            // reports the end for an empty list.
            if (lines.Count == 0)
            {
                currentLineUnit = 0;
                currentLine = 1;
                return;
            }
            if (currentLineUnit < lines.List.ElementAt(currentLine).getNumUnits() - 1)
                currentLineUnit++;
            else
            {
                currentLineUnit = 0;
                currentLine++;
            }
        }

        public LineUnit getCurrentUnit()
        {
            if (isAtEnd())
                return null;

            return lines.List.ElementAt(currentLine).getUnit(currentLineUnit);
        }

        /// <summary>
        /// Dumps every line from the first number to the last through Env.dumpBuffer, or returns an
        /// empty string when there are no lines.
        /// </summary>
        public String toString()
        {
            if (lines == null)
                return "";

            if (lines.Count == 0)
                return "";

            return Env.dumpBuffer(this, true, lines.List.First().getLineNumber(), lines.List.Last().getLineNumber());
        }

    }
}
