/*
 * Answers type-relation questions through reflection and walks up WPF element trees. The
 * derivation checks wrap IsAssignableFrom, the generic checks rest on
 * GetTypeWithGenericDefinition, GetParentObject follows content, logical or visual parents, and
 * FindAncestor climbs the visual tree only.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace SignalStudio.Controls
{
    public static class TypeExtensions
    {
        public static bool IsDerivedFrom(this Type derivedType, Type baseType)
        {
            // Also true when both types are equal, or when baseType is an interface that
            // derivedType implements.
            return baseType.IsAssignableFrom(derivedType);
        }

        public static bool IsDerivedFrom<T>(this Type derivedType)
        {
            return typeof(T).IsAssignableFrom(derivedType);
        }

        public static string PartialAssemblyQualifiedName(this Type type)
        {
            // A type Foo.Bar in assembly Baz gives "Foo.Bar, Baz", with no version, culture or key
            // part.
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        public static bool IsDerivedFromGenericType(this Type type, Type definition)
        {
            return type.GetTypeWithGenericDefinition(definition) != null;
        }

        public static bool IsDerivedFromGenericType<T>(this Type genericType)
        {
            // Here the receiver is the generic definition and T is the type tested, the reverse of
            // the roles in the overload above.
            return typeof(T).IsDerivedFromGenericType(genericType);
        }

        public static Type GetTypeWithGenericDefinition(this Type type, Type genericType)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (genericType == null)
            {
                throw new ArgumentNullException("genericType");
            }

            // Only open definitions such as List<> are accepted; a closed type such as List<int>
            // throws.
            if (genericType.IsGenericTypeDefinition == false)
            {
                throw new ArgumentException("The type must be generic.", "genericType");
            }

            // Implemented interfaces are searched first. If none matches, the loop below still
            // checks type itself, which covers a type that is the constructed interface.
            if (genericType.IsInterface == true)
            {
                foreach (Type @interface in type.GetInterfaces())
                {
                    if ((@interface.IsGenericType == true) && (@interface.GetGenericTypeDefinition() == genericType))
                    {
                        return @interface;
                    }
                }
            }

            // Walks from type itself up through each base class: a class deriving from List<int>,
            // with definition List<>, returns List<int>.
            for (Type current = type; current != null; current = current.BaseType)
            {
                if ((current.IsGenericType == true) && (current.GetGenericTypeDefinition() == genericType))
                {
                    return current;
                }
            }

            // Null means no match, which IsDerivedFromGenericType reads as false.
            return null;
        }

        /// <summary>
        /// Prefers the content or logical parent and falls back to the visual parent, so template
        /// parts without a logical parent still get one.
        /// </summary>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            //handle content elements separately
            var contentElement = child as ContentElement;
            if (contentElement != null)
            {
                var parent = ContentOperations.GetParent(contentElement);

                if (parent != null)
                {
                    return parent;
                }

                //also try searching for parent in framework elements (such as DockPanel, etc)
                var fce = contentElement as FrameworkContentElement;
                // A content element never reaches VisualTreeHelper, which handles only Visual and
                // Visual3D objects.
                return fce == null ? null : fce.Parent;
            }

            //also try searching for parent in framework elements (such as DockPanel, etc)
            var frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;

                if (parent != null)
                {
                    return parent;
                }
            }

            //if it's not a ContentElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }

        public static T FindAncestor<T>(this DependencyObject dependencyObject) where T : DependencyObject
        {
            return FindVisualParent<T>(dependencyObject);
        }

        /// <summary>
        /// Climbs one visual parent per recursive call and returns the nearest one of type T, or
        /// null at the root. child itself is never returned, and logical parents are not followed.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
            {
                return null;
            }

            //check if the parent matches the type we're looking for
            var parent = parentObject as T;

            if (parent != null)
            {
                return parent;
            }

            return FindVisualParent<T>(parentObject);
        }
    }
}
