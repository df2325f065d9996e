/*
 * Walks a parsed formula tree depth first and turns each node into calls to the abstract step
 * methods of CodeInterpreter, so a subclass only decides what each step produces. A single
 * register holds the running result. An operation step takes its other operand either from the
 * variable visited right after it or from PullFromMemory. A subexpression result that must survive
 * while the other side is computed is saved with PushToMemory. Variable nodes do nothing here; a
 * subclass overrides Visit(Variable) to attach the operand to the last emitted step.
 */
using System;
using ModuleConfigurator.Plugins.Common.LogicRules.Expressions;
using ModuleConfigurator.Plugins.Common.LogicRules.Properties;

namespace ModuleConfigurator.Plugins.Common.LogicRules
{
    /// <summary>
    /// Абстрактный класс для подготовки команд формулы распознанной 
    /// алгоритмом поиска в глубину и слева направо
    /// </summary>
    public abstract class CodeGeneratorBase : CodeInterpreter, IVisitor
    {
        public virtual void Visit(UnaryExpression expression)
        {
            // A lone variable under the unary node is loaded first, so the operand visit that
            // follows can complete that MoveToReg step; a subexpression operand loads the register
            // itself. Only negation adds a step afterwards, e.g. !a gives MoveToReg, visit a,
            // Negate.
            if (expression.Operand.GetType() == typeof(Variable))
            {
                MoveToReg();
            }
            expression.Operand.Accept(this);
            if (expression.Operation == UnaryExpression.EOperation.Negation)
            {
                Negate();
            }
        }

        public virtual void Visit(BinaryExpression expression)
        {
            bool bLeftVariable  = expression.LeftOperand.GetType()  == typeof(Variable);
            bool bRightVariable = expression.RightOperand.GetType() == typeof(Variable);
            // Both sides plain variables: load one first, e.g. a | b gives MoveToReg, visit a,
            // BitwiseOr, visit b, where each visit completes the step just emitted.
            if (bLeftVariable & bRightVariable)
            {
                MoveToReg();
            }
            // With a variable on the right, the left side goes into the register and the right
            // variable becomes the operand of the operation step. This is the only branch that
            // accepts Assign, so an assignment target must be a variable on the right.
            if (bRightVariable)
            {
                expression.LeftOperand.Accept(this);
                switch (expression.Operation)
                {
                    case BinaryExpression.EOperation.Assign:
                        Assign();
                        break;
                    case BinaryExpression.EOperation.BitwiseOr:
                        BitwiseOr();
                        break;
                    case BinaryExpression.EOperation.BitwiseXor:
                        BitwiseXor();
                        break;
                    case BinaryExpression.EOperation.BitwiseAnd:
                        BitwiseAnd();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                expression.RightOperand.Accept(this);
                return;
            }
            // The right side is a subexpression, so it is computed into the register before
            // anything else.
            expression.RightOperand.Accept(this);
            // A variable on the left becomes the operand of the step that follows the right
            // result, which relies on Or, Xor and And giving the same value with sides swapped;
            // assigning into a computed value throws ArgumentException.
            if (bLeftVariable)
            {
                switch (expression.Operation)
                {
                    case BinaryExpression.EOperation.Assign:
                        throw new ArgumentException(Resources.AssignError);
                    case BinaryExpression.EOperation.BitwiseOr:
                        BitwiseOr();
                        expression.LeftOperand.Accept(this);
                        break;
                    case BinaryExpression.EOperation.BitwiseXor:
                        BitwiseXor();
                        expression.LeftOperand.Accept(this);
                        break;
                    case BinaryExpression.EOperation.BitwiseAnd:
                        BitwiseAnd();
                        expression.LeftOperand.Accept(this);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                return;
            }
            // Both sides are subexpressions: the right result is saved so the register is free for
            // the left one. After the operation step, PullFromMemory supplies the saved value as
            // that step's operand, so pushing must precede the left visit and pulling must follow
            // the operation.
            PushToMemory();
            expression.LeftOperand.Accept(this);
            switch (expression.Operation)
            {
                case BinaryExpression.EOperation.Assign:
                    throw new ArgumentException(Resources.AssignError);
                case BinaryExpression.EOperation.BitwiseOr:
                    BitwiseOr();
                    break;
                case BinaryExpression.EOperation.BitwiseXor:
                    BitwiseXor();
                    break;
                case BinaryExpression.EOperation.BitwiseAnd:
                    BitwiseAnd();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            PullFromMemory();
        }

        public virtual void Visit(Variable variable)
        {
        }
    }
}
