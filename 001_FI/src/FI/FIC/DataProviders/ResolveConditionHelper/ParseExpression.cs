/*
 * Turns a condition expression into a binary tree in two steps. ParseToPostOrder converts the
 * infix text to postfix (reverse Polish) order using an operator stack, and ConvertPostOrderToTree
 * rebuilds the tree from that postfix list. Each operand is a single character and spaces are
 * skipped; OperatorString decides which characters are operators and how they rank. The caller
 * owns the output list filled by the first step and passes it to the second.
 */
using System;
using System.Collections.Generic;

namespace FI.FIC.DataProviders.ResolveConditionHelper
{
    /// <summary>
    /// A leaf node has IsValue true and one operand character in Value; an inner node has IsValue
    /// false, the operator in Operator and both subtrees set.
    /// </summary>
    public class Node
    {
        public Node LOperand { get; set; }
        public string Operator { get; set; }
        public Node ROperand { get; set; }
        public string Value { get; set; }
        public bool IsValue { get; set; }
    }

    /// <summary>
    /// 解析表达式
    /// </summary>
    public class ParseExpession
    {
        /// <summary>
        /// 解析表达式
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="operands"></param>
        public static void ParseToPostOrder(string expression, List<char> operands)
        {
            // A null, empty or all-space expression leaves operands unchanged.
            if (string.IsNullOrEmpty(expression) || string.IsNullOrEmpty(expression.Trim()))
            {
                return;
            }
            // Holds pending '(' characters and operators; the top is the last element.
            List<char> stack = new List<char>();

            for (int i = 0; i < expression.Length; i++)
            {
                char c = expression[i];
                if (c != ' ')
                {
                    if (OperatorString.IsLeftChar(c))//是左括号
                    {
                        stack.Add(c);
                    }
                    else if (OperatorString.IsRightChar(c))//是右括号
                    {
                        // Pops operators into the output down to the nearest '(', which is removed
                        // but not emitted. Example: "a*(b+c)" emits "abc+*"; the '+' is popped
                        // here and the '*' at the end.
                        for (int j = stack.Count - 1; j >= 0; j--)
                        {
                            if (stack[j] == OperatorString.LChar)
                            {
                                stack.RemoveAt(j);
                                break;
                            }
                            else
                            {
                                operands.Add(stack[j]);
                                stack.RemoveAt(j);
                            }
                        }
                    }
                    else if (!OperatorString.IsOperator(c))//是操作数
                    {
                        // Any other character is emitted at once as an operand of one character,
                        // so "ab" counts as two operands.
                        operands.Add(c);
                    }
                    else//操作符
                    {
                        // Pops every operator of higher precedence, so equal precedence does
                        // not pop. Example: "a+b+c" gives "abc++" and "a*b+c" gives "ab*c+".
                        while (stack.Count > 0 && !OperatorString.IsChar(stack[stack.Count - 1])
                            && OperatorString.Compare(c, stack[stack.Count - 1]) == -1)
                        {
                            operands.Add(stack[stack.Count - 1]);
                            stack.RemoveAt(stack.Count - 1);
                        }
                        stack.Add(c);
                    }
                }
            }
            // Whatever remains on the stack is emitted from the top down.
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                operands.Add(stack[i]);
            }
        }

        /// <summary>
        /// 把已经解析的逆波兰表达式转换为树结构返回
        /// </summary>
        public static Node ConvertPostOrderToTree(List<char> expression)
        {
            List<Node> stack = new List<Node>();

            // Operands push leaves and an operator pops two nodes. Example: "ab*c+" builds '*'(a,
            // b) and then '+'('*'(a, b), c).
            foreach (char c in expression)
            {
                Node node = new Node();
                if (!OperatorString.IsOperator(c))
                {
                    node.Value = c.ToString();
                    node.IsValue = true;
                    stack.Add(node);
                }
                else
                {
                    // The second node from the top becomes the left operand because it was emitted
                    // first. This needs two nodes on the stack; with fewer, the index goes
                    // negative and throws.
                    node.LOperand = stack[stack.Count - 2];
                    node.ROperand = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                    stack.RemoveAt(stack.Count - 1);
                    node.Operator = c.ToString();
                    node.IsValue = false;
                    stack.Add(node);
                }
            }
            // The root is the last node left; an empty list has no node, so this index throws.
            return stack[stack.Count - 1];
        }
    }
}
