/*
 * Extension methods on LiteDatabase that read and write any type T through the collection named
 * after T. Insert and Update take the document key from GetKeyValue, which finds it by reflection
 * over T's properties on every call, including attributes from a linked metadata class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LiteDB;

namespace Tool.DataAccess
{
    /// <summary>
    /// 数据层的LiteDB操作基类
    /// </summary>
    internal static class Re
    {

        /// <summary>
        /// 查询列表
        /// </summary>
        internal static List<T> GetList<T>(this LiteDatabase db, Expression<Func<T, bool>> predicate = null)
        {
            // A null predicate means no filter, and every document is returned.
            if (predicate != null)
            {
                return db.GetCollection<T>().Find(predicate).ToList();
            }

            return db.GetCollection<T>().FindAll().ToList();
        }


        /// <summary>
        /// 新增
        /// </summary>
        internal static void Insert<T>(this LiteDatabase db, T m)
        {
            BsonValue keyValue = GetKeyValue(m);
            db.GetCollection<T>().Insert(keyValue, m);
        }

        /// <summary>
        /// 更新
        /// </summary>
        internal static bool Update<T>(this LiteDatabase db, T m)
        {
            BsonValue keyValue = GetKeyValue(m);
            // Returns false when no stored document has that key.
            return db.GetCollection<T>().Update(keyValue, m);
        }

        /// <summary>
        /// 获取属性是KeyAttribute的值，若没有，获取对应属性为"id"的值
        /// </summary>
        /// <typeparam name="T">传入实体的类型</typeparam>
        /// <param name="obj">要出入的实体对象</param>
        private static BsonValue GetKeyValue<T>(T obj)
        {
            Type t = typeof(T);
            // This provider also reports attributes declared on a class linked through
            // MetadataTypeAttribute, so a KeyAttribute placed there is found.
            var metaProvider = new AssociatedMetadataTypeTypeDescriptionProvider(t);
            var typeDescriptor = metaProvider.GetTypeDescriptor(t);
            if (typeDescriptor == null)
            {
                return null;
            }

            object keyValue = null;

            // Scans the properties in descriptor order and stops at the first one that is named id
            // in any letter case or carries KeyAttribute, whichever comes first. For example,
            // properties Id then Code with [Key] give the value of Id.
            foreach (PropertyDescriptor desc in typeDescriptor.GetProperties())
            {

                if (desc.Name.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    keyValue = desc.GetValue(obj);
                    break;
                }

                bool isKey = false;

                foreach (Attribute attr in desc.Attributes)
                {
                    if (attr is KeyAttribute)
                    {
                        isKey = true;
                        break;
                    }
                }
                if (isKey)
                {
                    keyValue = desc.GetValue(obj);
                    break;
                }
            }

            // No matching property and a null property value both give null.
            if (keyValue != null)
            {
                return new BsonValue(keyValue);
            }
            else { return null; }

        }
    }
}
