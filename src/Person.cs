/*
 * Holds a person's name, code, PersonType and the time they were reported, and decides whether the
 * record counts as filled in and whether that time has aged past a timeout. Constructors either
 * start an empty record of a given type or fill the fields, mapping DetailTypes to PersonType
 * where one is passed.
 */
using System;

namespace Libs
{
    public class Person
    {
        public String name;
        public String code;
        public DateTime informedTime;
        public PersonType type;

        public Person(PersonType type)
        {
            this.type = type;
            // Clears only name, code and time; the type just set is kept.
            ResetPerson();
        }

        public Person(String personName, String personCode, DateTime informedTime)
        {
            this.name = personName;
            this.code = personCode;
            this.informedTime = informedTime;
        }

        public Person(String personName, String personCode, DateTime informedTime, PersonType type) : this(personName, personCode, informedTime)
        {
            this.type = type;
        }

        public Person(String personName, String personCode, DateTime informedTime, DetailTypes type) : this(personName, personCode, informedTime)
        {
            // DetailTypes values other than these three leave type at its default value.
            switch(type)
            {
                case DetailTypes.Operator:
                    this.type = PersonType.Operator;
                    break;
                case DetailTypes.Customer:
                    this.type = PersonType.Customer;
                    break;
                case DetailTypes.Supervisor:
                    this.type = PersonType.Supervisor;
                    break;
                default:
                    break;
            }
        }

        public void ResetPerson()
        {
            name = String.Empty;
            code = String.Empty;
            informedTime = DateTime.MinValue;
        }

        public bool IsSet()
        {
           // The code is not checked, so a record with a name and a time but an empty code counts
           // as set.
           if ( !String.IsNullOrWhiteSpace(name) && informedTime > DateTime.MinValue)
               return true;

           return false;
        }

        public bool IsTimeoutExpired(int secsTimeout)
        {
            // informedTime is compared with the local DateTime.Now, so it has to be stored in
            // local time for the timeout to be measured correctly.
            return Utils.ExpiredTimeout(DateTime.Now, this.informedTime, secsTimeout);
        }
        
    }

}
