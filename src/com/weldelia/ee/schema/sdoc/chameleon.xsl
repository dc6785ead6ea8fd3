<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:xs="http://www.w3.org/2001/XMLSchema"
    xmlns:msxsl="urn:schemas-microsoft-com:xslt" exclude-result-prefixes="msxsl">
  <!-- Gives an included schema document without a target namespace the namespace of the including one: names
       declared in it get that namespace, and so do its unprefixed references, through a default namespace. -->
  <xsl:param name="newTargetNamespace"/>
  <xsl:variable name="declaration"><xsl:element name="d" namespace="{$newTargetNamespace}"/></xsl:variable>
  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*|node()"/></xsl:copy>
  </xsl:template>
  <xsl:template match="/xs:schema">
    <xsl:copy>
      <xsl:if test="not(namespace::*[name()=''])">
        <xsl:copy-of select="msxsl:node-set($declaration)/*/namespace::*[name()='']"/>
      </xsl:if>
      <xsl:apply-templates select="@*"/>
      <xsl:attribute name="targetNamespace"><xsl:value-of select="$newTargetNamespace"/></xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
