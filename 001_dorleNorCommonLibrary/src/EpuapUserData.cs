/*
 * Maps an XML record named DaneZPOsobyFizycznej in the ppzp namespace to a login, a profile id and
 * personal fields. The name, second name, surname and PESEL elements use a separate person
 * namespace, so XmlSerializer fills them only when the input puts them in that namespace;
 * otherwise they stay null.
 */
using System;
using System.Xml.Serialization;

namespace dorleNor.Common.Library
{
    [Serializable]
    [XmlRoot("DaneZPOsobyFizycznej", Namespace = "http://crd.gov.pl/xml/schematy/ppzp/")]
    public class EpuapUserData
    {
        [XmlElement("IdKontaUzytkownikaEpuap")]
        public string Login { get; set; }
        [XmlElement("IdZaufanegoProfilu")]
        public string Id { get; set; }
        [XmlElement("Imie", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
        public string Name { get; set; }
        [XmlElement("ImieDrugie", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
        public string SecondName { get; set; }
        [XmlElement("Nazwisko", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
        public string Surname { get; set; }
        [XmlElement("PESEL", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
        public string PESEL { get; set; }
    }
}
