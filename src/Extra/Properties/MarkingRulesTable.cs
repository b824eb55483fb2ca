/*
 * Shows a list of text-marking rules as an editable six-column grid on top of FTable, which reads
 * and writes cells through the Rows, Get and Set overrides. The column-definition arrays and the
 * switch cases in Get and Set share the same index order. Changes go straight into the rule
 * objects in the list, and the list itself is shared with whoever passed it in. After each
 * structural change, Render is called with a row index: -1 at construction, otherwise the added
 * row or the nearest surviving row.
 */
using System.Collections.Generic;

namespace Flux
{
    class MarkingRulesTable : FTable
    {

        /// <summary>
        /// The caller's list is kept rather than copied, so edits show up in it. A null list is
        /// replaced with an empty one, which Rules then returns.
        /// </summary>
        public MarkingRulesTable(List<TextMarkRule> rules)
        {
            mRules = rules;
            if ( mRules == null )
            {
                mRules = new List<TextMarkRule>();
            }
            Render(-1);
            
        }

        public List<TextMarkRule> Rules
        {
            get
            {
                return mRules;
            }
        }

        public void AddNewRule()
        {
            mRules.Add(new TextMarkRule());
            Render(mRules.Count - 1);
            RaiseModifiedEvent();
        }

        public void DeleteRule()
        {
            // Removing the last row moves the index back by one. With 3 rules, deleting row 2
            // passes 1 to Render. When the list becomes empty, -1 is passed.
            int row = Row;
            if ( row >= 0 && row < mRules.Count )
            {
                mRules.RemoveAt(row);
                if ( row >= mRules.Count )
                {
                    row = mRules.Count - 1;
                }
                Render(row);
                RaiseModifiedEvent();
            }
        }

        // Переопределенные функции класса FTable

        protected override string[] ColName
        {
            get
            {
                // The entries here and in ColType and ColWidth are matched by index to the column
                // numbers used in Get and Set.
                return new string[] { "", "Текст".XL(), "Высота".XL(), "Ориентация".XL(), "Гор.Привязка".XL(), "Верт.Привязка".XL() };
            }
        }

        protected override EType[] ColType
        {
            get
            {
                return new EType[] {EType.Checkbox, EType.Text, EType.Text, EType.Enumeration, EType.Enumeration, EType.Enumeration};
            }
        }

        protected override double[] ColWidth
        {
            get
            {
                return new double[] {30, 250, 50, 200, 100, 100};
            }
        }

        protected override int Rows
        {
            get
            {
                return mRules.Count;
            }
        }

        protected override object Get(int row, int col)
        {
            TextMarkRule rule = mRules[row];
            switch ( col )
            {
                case 0:
                    // The checkbox shows the opposite of Disabled, and Set inverts it back.
                    return !rule.Disabled;
                case 1:
                    return rule.TextExp ?? "";
                case 2:
                    // Height is stored unscaled and shown times UI.UnitScale. With a scale of 10,
                    // a height of 2.5 displays as 25.
                    return (rule.Height * UI.UnitScale).ToS(UI.UnitPrecision);
                case 3:
                    return rule.Orientation;
                case 4:
                    return rule.HAlignment;
                case 5:
                    return rule.VAlignment;
                default:
                    return "";
            }
        }

        protected override object GetTooltip(int row, int col)
        {
            if ( col == 1  )
            {
                return ("Регулярное выражение, например, для подсвечивания текста только той\nзаметки, которая пишется после запятой в заметке: ^.*?, (.*)$0.\n" +
                    "В этом выражении ^ указывает на начало строки, $ на конец строки, .*?\nозначает любые символы кроме перевода строки, минимально возможное количество раз,\n" +
                     "а \"$0\" указывает на содержимое выражения в скобках, не принимая во внимание первую запятую в строке.\n" +
                     "Для простого выделения всей заметки укажите это выражение: .*, оно будет принято по умолчанию, если поле пустое.").XL();
            }
            return null;
        }

        protected override bool Set(int row, int col, object value)
        {
            TextMarkRule rule = mRules[row];
            switch ( col )
            {
                case 0:
                    rule.Disabled = !(bool)value;
                    break;
                case 1:
                    rule.TextExp = (string)value;
                    break;
                case 2:
                    rule.Height = (float)(value.ToString().ToDouble(rule.Height * UI.UnitScale) / UI.UnitScale);
                    break;
                case 3:
                    // These direct casts require the grid to supply values of exactly these types.
                    rule.Orientation = (TextMarkRule.ETextMarkOrientation)value;
                    break;
                case 4:
                    rule.HAlignment = (EHorizontalAlignment)value;
                    break;
                case 5:
                    rule.VAlignment = (EVerticalAlignment)value;
                    break;
            }
            return true;
        }

        /// <summary>
        /// This list is never null once the constructor has finished.
        /// </summary>
        private List<TextMarkRule> mRules;

    }
}
