<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:xs="http://www.w3.org/2001/XMLSchema">
  <!-- Replaces each top-level component of the overridden schema document by the component of the same kind and
       name in the xs:override element; an overriding component with no counterpart is reported. -->
  <xsl:param name="overrideElement"/>
  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*|node()"/></xsl:copy>
  </xsl:template>
  <xsl:template match="/xs:schema">
    <xsl:variable name="schema" select="."/>
    <xsl:for-each select="$overrideElement/*[@name]">
      <xsl:if test="not($schema/*[local-name()=local-name(current()) and @name=current()/@name])">
        <xsl:message>The overridden schema document has no <xsl:value-of select="local-name()"/> named <xsl:value-of select="@name"/></xsl:message>
      </xsl:if>
    </xsl:for-each>
    <xsl:copy><xsl:apply-templates select="@*|node()"/></xsl:copy>
  </xsl:template>
  <xsl:template match="/xs:schema/*[@name]">
    <xsl:variable name="replacement" select="$overrideElement/*[local-name()=local-name(current()) and @name=current()/@name]"/>
    <xsl:copy-of select="$replacement | self::node()[not($replacement)]"/>
  </xsl:template>
</xsl:stylesheet>
